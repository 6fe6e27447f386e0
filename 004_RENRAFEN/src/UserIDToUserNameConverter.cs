/*
 * Turns a user ID from a WPF binding into a display name by looking it up in a copy of the user
 * table that is loaded once, when the converter is constructed. Whether it shows the short caption
 * or the full "Frau/Herr [Title] Forename Surname" form is taken from UserConfig at that point and
 * can be changed later through IsFullName. Users added to the database after construction are not
 * found. ConvertBack returns null, so the converter works only one way.
 */
using System;
using System.Windows.Data;
using RENRAFEN;
using System.ComponentModel;
using System.Windows;

namespace RENRAFEN
{
    class UserIDToUserNameConverter : IValueConverter
    {
        private tr4lDataTableAdapters.tbl_userTableAdapter userAdapter;
        private bool isFullName;
        public bool IsFullName
        {
            get { return isFullName; }
            set { isFullName = value; }
        }

        private tr4lData.tbl_userDataTable userTable;
        public UserIDToUserNameConverter()
        {
            // In the designer the constructor returns early and leaves userAdapter and userTable
            // null. Convert checks design mode first for this reason.
            if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue) { return; }
            userAdapter = new tr4lDataTableAdapters.tbl_userTableAdapter();

            isFullName = RENRAFEN.UserConfig.Current.isFullName;
            userTable = userAdapter.GetData();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue) { return "Design Mode"; }
            long i;
            // The value may be any object whose text parses as a long. A null value, text that
            // does not parse, or an unknown ID all give "Not Found".
            if (value != null && long.TryParse(value.ToString(), out i) && userTable.FindByID(i) != null)
            {
                if (!IsFullName)
                {
                    return userTable.FindByID(i).Caption.ToString();
                }
                else
                {
                    string gender = (userTable.FindByID(i).GenderIsFemale) ? "Frau " : "Herr ";
                    // Title is checked against DBNull through the indexer, so a missing title adds
                    // nothing. For example, a female user with title "Dr." becomes "Frau Dr. Anna
                    // Muster".
                    string title = (userTable.FindByID(i)["Title"] != System.DBNull.Value) ? userTable.FindByID(i).Title + " " : string.Empty;
                    return gender + title + userTable.FindByID(i).Forename + " " + userTable.FindByID(i).Surname;
                }
            }
            return "Not Found";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
