using System.Windows;

namespace RENRAFEN.Modules.UserManagement
{
    /// <summary>
    /// Enthält Hilfsmethoden des UserManagement-Moduls
    /// </summary>
    public class Helpers
    {
        /// <summary>
        /// Zeigt das AccessManagement-Fenster an.
        /// </summary>
        public static void ShowAccessManagementWindow()
        {
            // Only one AccessManagement window is kept. An open one is activated instead of
            // opening a second.
            foreach (Window wnd in Application.Current.Windows)
                if (wnd is AccessManagement)
                {
                    (wnd as AccessManagement).Activate();
                    return;
                }

            AccessManagement am = new AccessManagement();
            am.Show();
        }

        /// <summary>
        /// Aktualisiert das AccessManagement-Fenster, falls eines geöffnet ist.
        /// </summary>
        public static void RefreshAccessManagementWindow()
        {
            // Without an open AccessManagement window this does nothing. With several, only the
            // first is refreshed.
            foreach (Window wnd in Application.Current.Windows)
                if (wnd is AccessManagement)
                {
                    (wnd as AccessManagement).RefreshUserAndGroups();
                    return;
                }
        }

        /// <summary>
        /// Aktualisiert das GroupWindow für die per Parameter angegebenen IDs, falls dafür eines geöffnet ist.
        /// </summary>
        /// <param name="GroupIds">Liste der IDs</param>
        public static void RefreshGroupWindow(params long[] GroupIds)
        {
            // For each ID only the first matching window is refreshed. The break leaves only the
            // inner loop. It reloads that window's users, not its modules.
            foreach (long id in GroupIds)
                foreach (Window wnd in Application.Current.Windows)
                    if (wnd is GroupWindow)
                    {
                        GroupWindow gw = wnd as GroupWindow;
                        if (gw.GroupId == id)
                        {
                            gw.RefreshUsers();
                            break;
                        }
                    }
        }

        /// <summary>
        /// Aktualisiert das UserWindow für die per Parameter angegebenen IDs, falls dafür eines geöffnet ist.
        /// </summary>
        /// <param name="UserIds">Liste der IDs</param>
        public static void RefreshUserWindow(params long[] UserIds)
        {
            // For each ID only the first matching UserWindow reloads its groups. IDs without an
            // open window are skipped.
            foreach (long id in UserIds)
                foreach (Window wnd in Application.Current.Windows)
                    if (wnd is UserWindow)
                    {
                        UserWindow uw = wnd as UserWindow;
                        if (uw.UserID == id)
                        {
                            uw.RefreshGroups();
                            break;
                        }
                    }
        }

        /// <summary>
        /// Zeigt das Eigenschaftenfenster einer Gruppe an. Falls eines bereits geöffnet ist, wird dieses verwendet.
        /// </summary>
        /// <param name="GroupId">ID der Gruppe, für die der Benutzer aufgerufen werden soll.</param>
        /// <returns>GroupWindow</returns>
        public static GroupWindow ShowGroupWindow(long GroupId = -1)
        {
            // The default -1 also matches an open window for an unsaved group, so that window is
            // reused instead of opening a second blank one. After its first save, GroupId changes
            // and it no longer matches -1.
            foreach (Window wnd in Application.Current.Windows)
                if (wnd is GroupWindow)
                {
                    GroupWindow gw = wnd as GroupWindow;
                    if (gw.GroupId == GroupId)
                    {
                        gw.Activate();
                        return gw;
                    }
                }

            GroupWindow win = new GroupWindow(GroupId);
            win.Show();
            return win;
        }

        /// <summary>
        /// Zeigt das Eigenschaftenfenster eines Benutzers an. Falls eines bereits geöffnet ist, wird dieses verwendet.
        /// </summary>
        /// <param name="UserId">ID des Benutzers, für den der Benutzer aufgerufen werden soll.</param>
        public static UserWindow ShowUserWindow(long UserId = -1)
        {
            // As in ShowGroupWindow, -1 matches an open window for a user that is not saved yet.
            foreach (Window wnd in Application.Current.Windows)
                if (wnd is UserWindow)
                {
                    UserWindow gw = wnd as UserWindow;
                    if (gw.UserID == UserId)
                    {
                        gw.Activate();
                        return gw;
                    }
                }

            UserWindow win = new UserWindow(UserId);
            win.Show();
            return win;
        }
    }
}
