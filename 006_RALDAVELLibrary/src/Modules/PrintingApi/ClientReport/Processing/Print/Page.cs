using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing.Print
{
    public class Page
    {
        public Page()
        {

        }
        /// <summary>
        /// Repräsentiert eine Seite im DIN-Format.
        /// <para>Nach Indices:</para>
        /// <para>0=A0, 1=A1.4, 2=A2, 3=A3.4, 4=A4, 5=A5.4, 6=A6, 7=A7.4, 8=A8, 9=A9.4+, 10=A10+, 11=A11+</para>
        /// </summary>
        public class DINPage
        {
            #region Fields
            private PaperRow type; 
            int index;
            PageLengthSI width;
            PageLengthSI height;
            #endregion

            public DINPage ToLandscape()
            {
               return new DINPage(type, index, true);
            }

            /// <summary>
            /// Converts centimetres to WPF device-independent units at 96 per inch; 1 cm gives
            /// about 37.8.
            /// </summary>
            private double cmTodots(double cm)
            {
                return cm * 96d * 0.393700787;
            }
            /// <summary>
            /// Erstellt eine neue Seite, die einem DIN-Format entspricht.
            /// </summary>
            /// <param name="MarginLeft">inKl. MarginRight muss kleiner width in cm sein.</param>
            /// <param name="MarginRight">inKl. MarginLeft muss kleiner width in cm sein.</param>
            /// <param name="MarginBottom">inKl. MarginTop muss kleiner height in cm sein.</param>
            /// <param name="MarginTop">inKl. MarginBottom muss kleiner height in cm sein.</param>
            public PageContent NewPage(double MarginLeft, double MarginRight,
            double MarginBottom, double MarginTop)
            {
                PageContent page = new PageContent();

                FixedPage fp = new FixedPage();
                fp.Height = this.Height.dots;
                fp.Width = this.Width.dots;
                
                // Do the Layout pass
                fp.Measure(this.Size);
                // NOTE: This call is required to get the DesiredSize updated for some
                // reason
                fp.UpdateLayout();


                //MainContent
                Grid FPCell = new Grid();
                FPCell.VerticalAlignment = VerticalAlignment.Top;
                FPCell.HorizontalAlignment = HorizontalAlignment.Left;
                // Cell width is the page width less both side margins, clamped at zero when the
                // margins exceed the page.
                FPCell.Width = (this.width.dots - cmTodots(MarginLeft + MarginRight)) < 0 ? 0 : this.width.dots - cmTodots(MarginLeft + MarginRight);
                FPCell.Margin = new Thickness(cmTodots(MarginLeft), cmTodots(MarginTop), cmTodots(MarginRight), cmTodots(MarginBottom));
                fp.Children.Add(FPCell);


                page.Child = fp;
                return page;
            }
            /// <summary>
            /// Breite und Höhe der Seite in dots.
            /// </summary>
            public virtual Size Size
            {
                get
                {
                    return new Size(this.Width.dots, this.Height.dots);
                }
            }
            /// <summary>
            /// Erstellt ein DINPage-Objekt
            /// </summary>
            /// <param name="_Type">Art der DIN-Reihe</param>
            /// <param name="_Index">Index bei der entsprechenden DIN-Reihe</param>
            public DINPage(PaperRow _Type, int _Index, bool isLandscape = false)
            {
                type = _Type;
                index = _Index;
                double extra_hor = 0;
                double extra_vert = 0;
                // For series A the exponents are offset by ±0.25 so that A0 has an area of 1 m²
                // with a side ratio of √2.
                if (_Type == PaperRow.A)
                {
                    extra_hor = 0.25;
                    extra_vert = -0.25;
                }

                if (isLandscape)
                {
                    // Example: index 4 portrait gives width 2^(-2.25) ≈ 0.210 m and height
                    // 2^(-1.75) ≈ 0.297 m; landscape swaps them.
                    height = new PageLengthSI(Math.Pow(2, -(_Index / 2d) + extra_vert));
                    width = new PageLengthSI(Math.Pow(2, -(_Index / 2d) + extra_hor));
                }
                else
                {
                    width = new PageLengthSI(Math.Pow(2, -(_Index / 2d) + extra_vert));
                    height = new PageLengthSI(Math.Pow(2, -(_Index / 2d) + extra_hor));
                }
            }
            #region InnerClass PageLength-Structure
            public class PageLengthSI
            {
                private double sizeInMetre;
                /// <summary>
                /// Ctor
                /// </summary>
                public PageLengthSI(double _SizeInMetre)
                {
                    this.sizeInMetre = _SizeInMetre;
                }
                /// <summary>
                /// Gibt die Repräsentation der Länge in Metern wieder.
                /// </summary>
                public virtual double m
                {
                    get { return sizeInMetre; }
                }
                /// <summary>
                /// Gibt die Repräsentation der Länge in Dezimetern wieder.
                /// </summary>
                public virtual double dm
                {
                    get { return sizeInMetre * 10; }
                }
                /// <summary>
                /// Gibt die Repräsentation der Länge in Zentimetern wieder.
                /// </summary>
                public virtual double cm
                {
                    get { return sizeInMetre * 100; }
                }
                /// <summary>
                /// Gibt die Repräsentation der Länge in Millimetern wieder.
                /// </summary>
                public virtual double mm
                {
                    get { return sizeInMetre * 1000; }
                }
                /// <summary>
                /// Gibt die Repräsentation der Länge in Zoll wieder.
                /// </summary>
                public virtual double inch
                {
                    get { return cm * 0.393700787; }
                }
                /// <summary>
                /// Gibt die Repräsentation der Länge in der Dots-Skala wieder.
                /// </summary>
                public virtual double dots
                {
                    get { return inch * 96d; }
                }
            }
            #endregion
            /// <summary>
            /// Die Breite des DINPages.
            /// </summary>
            public virtual PageLengthSI Width
            {
                get
                {
                    return width;
                }
            }
            /// <summary>
            /// Die Höhe des DINPages.
            /// </summary>
            public virtual PageLengthSI Height
            {
                get
                {
                    return height;
                }
            }

            public string ToString()
            {
                // Yields names such as "A4", which GetDINPapers prefixes with "ISO" to match
                // PageMediaSizeName values.
                return Enum.GetName(typeof(PaperRow), type) + index.ToString();
            }
        }
        #region enums
        public enum PaperRow
        {
            A
        } 
        #endregion
        /// <summary>
        /// Gibt DT zurück mit Spalten: Caption (string), Object (object), PageMediaSizeName(object).
        /// </summary>
        public static DataTable GetDINPapers()
        {
            string[] paperrows = Enum.GetNames(typeof(PaperRow));
            DataTable dt = new DataTable("DIN Papers");
            dt.Columns.Add("Caption", typeof(string));
            dt.Columns.Add("Object", typeof(object));
            dt.Columns.Add("PageMediaSizeName", typeof(object));
            List<DataColumn> keys = new List<DataColumn>();
            keys.Add(dt.Columns["Caption"]);
            // Caption is the primary key, so each paper name can occur only once.
            dt.PrimaryKey = keys.ToArray();

            foreach (string name in paperrows)
            {
                PaperRow pr = (PaperRow)Enum.Parse(typeof(PaperRow), name);
                // Only indices 0 to 6 are listed; each name must resolve to a PageMediaSizeName
                // member or Enum.Parse throws.
                for (int i = 0; i <= 6; i++)
                {
                    DINPage page = new DINPage(pr, i);
                    PageMediaSizeName isoname = (PageMediaSizeName)Enum.Parse(typeof(PageMediaSizeName), "ISO" + page.ToString(), true);
                    dt.Rows.Add(page.ToString(), page, isoname);
                }                
            }
            return dt;
        }

    }
    
}
