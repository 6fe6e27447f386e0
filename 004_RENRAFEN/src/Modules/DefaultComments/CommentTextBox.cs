using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENRAFEN.Modules.DefaultComments
{
    /// <summary>
    /// Comment field of a time record. Its context menu offers the user's last comments: those of the current project
    /// (FlushHistoryList) and those of all projects (FlushStaticEntries, shared by every comment field), at most
    /// UserConfig.LastUsedCommentsCount each. Choosing one puts it into the field.
    /// </summary>
    public class CommentTextBox : TextBox
    {
        private static List<string> StaticEntries = new List<string>();
        private List<string> HistoryEntries = new List<string>();

        public CommentTextBox()
        {
            AcceptsReturn = true;
            TextWrapping = TextWrapping.Wrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ContextMenu = new ContextMenu();
            ContextMenuOpening += CommentTextBox_ContextMenuOpening;
        }

        /// <summary>
        /// Reloads the last comments of the logged-on user over all projects (shared by all comment fields).
        /// </summary>
        public void FlushStaticEntries()
        {
            StaticEntries = LoadComments(null);
        }

        /// <summary>
        /// Reloads the last comments of the logged-on user for this project.
        /// </summary>
        public void FlushHistoryList(long projectId)
        {
            HistoryEntries = LoadComments(projectId);
        }

        public void SetTextFocus()
        {
            Focus();
            Keyboard.Focus(this);
        }

        private static List<string> LoadComments(long? projectId)
        {
            var comments = new List<string>();
            using (var connection = new SqlConnection(Properties.Settings.Default.tr4lConnectionString))
            {
                var command = new SqlCommand(
                    "SELECT TOP (@Count) Comment FROM tbl_timerecords " +
                    "WHERE User_ID = @User_ID AND (@Project_ID IS NULL OR Project_ID = @Project_ID) AND Comment IS NOT NULL AND Comment <> '' " +
                    "GROUP BY Comment ORDER BY MAX(StartTime) DESC", connection);
                command.Parameters.AddWithValue("@Count", UserConfig.Current.LastUsedCommentsCount);
                command.Parameters.AddWithValue("@User_ID", UserSecurity.Users.AuthenticatedUser.ID);
                command.Parameters.Add("@Project_ID", System.Data.SqlDbType.BigInt).Value = (object)projectId ?? System.DBNull.Value;
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        comments.Add(reader.GetString(0));
                }
            }
            return comments;
        }

        private void CommentTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu.Items.Clear();
            ContextMenu.Items.Add(new MenuItem { Header = "Ausschneiden", Command = ApplicationCommands.Cut });
            ContextMenu.Items.Add(new MenuItem { Header = "Kopieren", Command = ApplicationCommands.Copy });
            ContextMenu.Items.Add(new MenuItem { Header = "Einfügen", Command = ApplicationCommands.Paste });

            AddEntries("Letzte Kommentare zum Projekt", HistoryEntries);
            AddEntries("Letzte Kommentare", StaticEntries);
        }

        private void AddEntries(string caption, List<string> entries)
        {
            if (entries.Count == 0)
                return;

            ContextMenu.Items.Add(new Separator());
            ContextMenu.Items.Add(new MenuItem { Header = caption, IsEnabled = false });
            foreach (string entry in entries)
            {
                var item = new MenuItem { Header = entry.Replace("_", "__") };
                item.Click += (s, e) =>
                {
                    Text = entry;
                    CaretIndex = Text.Length;
                    SetTextFocus();
                };
                ContextMenu.Items.Add(item);
            }
        }
    }
}
