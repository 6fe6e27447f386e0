using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENRAFEN.Modules.DefaultComments
{
    /// <summary>
    /// Comment box of a time record. Its context menu offers the comments last used by the logged-on user on the
    /// project (as many as UserConfig.LastUsedCommentsCount); picking one puts it into the box.
    /// </summary>
    public class CommentTextBox : TextBox
    {
        /// <summary>Comments per project, loaded once and shared by every comment box until FlushStaticEntries.</summary>
        private static Dictionary<long, List<string>> entries = new Dictionary<long, List<string>>();

        public CommentTextBox()
        {
            AcceptsReturn = true;
            TextWrapping = TextWrapping.Wrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ContextMenu = new ContextMenu();
        }

        /// <summary>Forgets the loaded comments of all projects (e.g. after a new logon).</summary>
        public void FlushStaticEntries()
        {
            entries.Clear();
        }

        /// <summary>Fills the context menu with the last comments of the project.</summary>
        public void FlushHistoryList(long projectId)
        {
            List<string> list;
            if (!entries.TryGetValue(projectId, out list))
            {
                tr4lDataTableAdapters.tbl_timerecordsTableAdapter adapter = new tr4lDataTableAdapters.tbl_timerecordsTableAdapter();
                list = adapter.GetDataByProjectUser(UserSecurity.Users.AuthenticatedUser.ID, projectId)
                    .Where(r => !r.IsNull("Comment") && r.Comment.Trim().Length > 0)
                    .Reverse().Select(r => r.Comment).Distinct()
                    .Take((int)UserConfig.Current.LastUsedCommentsCount).ToList();
                entries[projectId] = list;
            }
            ContextMenu.Items.Clear();
            foreach (string comment in list)
            {
                MenuItem item = new MenuItem { Header = comment.Replace("_", "__") };
                item.Click += (s, e) => { Text = comment; CaretIndex = Text.Length; };
                ContextMenu.Items.Add(item);
            }
        }

        /// <summary>Puts the keyboard focus into the box, the caret after the text.</summary>
        public void SetTextFocus()
        {
            Focus();
            Keyboard.Focus(this);
            CaretIndex = Text.Length;
        }
    }
}
