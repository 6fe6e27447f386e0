/*
 * Builds the WPF grid for one project's block on a report page: a bold caption, the rows of the
 * UserRow objects added for this page, and a bold sum line. The caller creates it, adds UserRow
 * objects, sets Minutes, Costs and IsSplitted, then calls GetProjectRow, which builds new elements
 * on each call. The layout of the sum line follows the project's first user: with a rate it has
 * rate and amount columns, without one only minutes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static RALDAVEL.Library.Modules.PrintingApi.ClientReport.PrintWrapper;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing.TableManager
{
    /// <summary>
    /// One project of a page: caption, the user rows placed on this page and the project sum.
    /// Height is that of the caption and sum alone, measured at construction; TableManager adds
    /// the user rows' heights itself.
    /// </summary>
    class ProjectRow
    {
        private FontFamily FM;
        private PrintProject Project;
        private TableManager TableManager;
        private List<UserRow> Users = new List<UserRow>();
        /// <summary>
        /// Fixed at construction; AddUserRow and later changes to Minutes, Costs or IsSplitted do
        /// not update it.
        /// </summary>
        private double height;

        public double Height
        {
            get { return height; }
        }
        public int Minutes;
        public double Costs;
        /// <summary>
        /// The project goes on on the next page, so its sum is a subtotal.
        /// </summary>
        public bool IsSplitted;

        public ProjectRow(PrintProject _Project, TableManager _TableManager)
        {
            FM = _TableManager.PM.FM;
            Project = _Project;
            TableManager = _TableManager;
            // Measured while Users is empty, Minutes and Costs are zero and IsSplitted is false,
            // so the measured grid holds only the caption and a "Projektsumme:" line.
            height = _TableManager.GetGridHeight(GetProjectRow());
        }

        public void AddUserRow(UserRow _UserRow)
        {
            Users.Add(_UserRow);
        }

        public bool HasUsers()
        {
            return Users.Count > 0;
        }

        /// <summary>
        /// Builds a new grid of three auto-height rows on each call: the caption, a stack of the
        /// added users' rows in the order they were added, and the sum line.
        /// </summary>
        public Grid GetProjectRow()
        {
            Grid ProjectRow = new Grid();
            ProjectRow.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            ProjectRow.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            ProjectRow.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            TextBlock Caption = new TextBlock();
            Caption.FontFamily = FM;
            // The reference is appended in brackets only when it has visible text: caption
            // "Website" with reference "R-12" gives "Website (R-12)", and with a blank reference
            // just "Website".
            Caption.Text = Project.Caption + (string.IsNullOrWhiteSpace(Project.Reference) ? string.Empty : " (" + Project.Reference + ")");
            Caption.Margin = Style.TextMargin;
            Caption.FontSize = 12.0;
            Caption.FontWeight = FontWeights.Bold;
            Caption.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(Caption, 0);
            ProjectRow.Children.Add(Caption);

            StackPanel UserRows = new StackPanel();
            foreach (UserRow u in Users)
            {
                UserRows.Children.Add(u.GetUserRow());
            }
            Grid.SetRow(UserRows, 1);
            ProjectRow.Children.Add(UserRows);

            // The sum line uses the columns of the user rows, so the minutes stand under theirs.
            bool hourly = Project.Users.Count > 0 && Project.Users[0].HourlyCosts >= 0;
            // Project.Users is the project's whole user list, not the rows on this page. A project
            // with no users, or whose first user has negative HourlyCosts, gets three columns
            // (indent, name, minutes); otherwise it gets five (indent, name, rate, minutes,
            // amount).
            Grid Sum = new Grid();
            Sum.ColumnDefinitions.Add(new ColumnDefinition() { Width = Style.UserRow.Column1 });
            Sum.ColumnDefinitions.Add(new ColumnDefinition() { Width = Style.UserRow.Column2 });
            if (hourly)
                Sum.ColumnDefinitions.Add(new ColumnDefinition() { Width = Style.UserRow.Column3 });
            Sum.ColumnDefinitions.Add(new ColumnDefinition() { Width = Style.UserRow.Column4 });
            if (hourly)
                Sum.ColumnDefinitions.Add(new ColumnDefinition() { Width = Style.UserRow.Column5 });

            TextBlock SumText = new TextBlock();
            SumText.FontFamily = FM;
            // Read on each call, so IsSplitted must be set before GetProjectRow for the subtotal
            // label to show.
            SumText.Text = IsSplitted ? "Zwischensumme:" : "Projektsumme:";
            SumText.Margin = Style.TextMargin;
            SumText.FontSize = 12.0;
            SumText.FontWeight = FontWeights.Bold;
            Grid.SetColumn(SumText, 1);
            Sum.Children.Add(SumText);

            TextBlock SumMinutes = new TextBlock();
            SumMinutes.FontFamily = FM;
            SumMinutes.Text = Minutes.ToString();
            SumMinutes.Margin = Style.ValueMargin;
            SumMinutes.FontSize = 12.0;
            SumMinutes.FontWeight = FontWeights.Bold;
            SumMinutes.HorizontalAlignment = Style.ValueAlignment;
            // Column 3 in the five-column layout and column 2 in the three-column one; both are
            // the minutes column.
            Grid.SetColumn(SumMinutes, hourly ? 3 : 2);
            Sum.Children.Add(SumMinutes);

            if (hourly)
            {
                TextBlock SumCosts = new TextBlock();
                SumCosts.FontFamily = FM;
                // Formatted with the current culture, so 1234.5 shows as "1234,5 €" under a German
                // culture.
                SumCosts.Text = Costs.ToString() + " €";
                SumCosts.Margin = Style.ValueMargin;
                SumCosts.FontSize = 12.0;
                SumCosts.FontWeight = FontWeights.Bold;
                SumCosts.HorizontalAlignment = Style.ValueAlignment;
                Grid.SetColumn(SumCosts, 4);
                Sum.Children.Add(SumCosts);
            }
            Grid.SetRow(Sum, 2);
            ProjectRow.Children.Add(Sum);

            return ProjectRow;
        }
    }
}
