/*
 * Holds one print layout in memory; PrintLayoutDataManager fills the two letterhead image fields
 * from Letterhead when loading and does not store them.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RENRAFEN.TR4LControls
{
    public class PrintLayoutRecord
    {
        /// <summary>
        /// A new record has ID -1 unless it is set; the default layout from the manager uses 0.
        /// </summary>
        public int ID = -1;
        public string Caption = "Default";
        public Thickness DefaultBorder = new Thickness(0, 0, 0, 0);
        public FontFamily Font = new FontFamily("Segoe UI");
        /// <summary>
        /// Each new record gets its own table from StaticValues.DefaultAddressFieldPositionTable.
        /// </summary>
        public DataTable AddressFieldPositionTable = StaticValues.DefaultAddressFieldPositionTable();
        public int SelectedAddressFieldPositionID = 1;
        public bool PaintFoldMarks;
        public bool PaintSiteNumbers;
        public bool PaintSiteNumbersBeginnPageTwo;
        public bool FirstPageDifferent;
        public Thickness FirstPageDifferentBorder = new Thickness(0, 0, 0, 0);
        public bool PaintSender;
        public byte[] Letterhead;
        public Image LetterheadAsImage;
        public BitmapImage LetterheadBitmapWithStreamSource;
    }
}
