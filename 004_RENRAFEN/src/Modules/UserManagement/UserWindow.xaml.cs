/*
 * Shows, creates and edits one user record and the groups it belongs to. When the window's source
 * is initialized, a background worker loads the user table and the user's groups. FinishFetchData
 * then fills the editor, or sets defaults when UserID is zero or less (a new user). The first save
 * of a new user stores a row, takes its new ID and raises SourceInitialized again, so the window
 * reloads as an existing user. Group add and drop run GroupUser changes on a worker, then replace
 * lvGroups.DataContext with a freshly fetched group list. Most handlers rely on users and
 * currentRow being set by the completed fetch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using JB.Threading;
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.UserManagement
{
	public partial class UserWindow
	{
		/// <summary>
		/// Carries both fetch results from the worker to FinishFetchData, since DoWorkEventArgs has
		/// only one Result slot.
		/// </summary>
		internal class AsyncData
		{
			public Users Users;
			public TelriNoTable GroupJoinUserID;
		}

		/// <summary>
		/// Worker argument for group add and drop: Ids are group IDs and TargetId is the user ID.
		/// </summary>
		internal class AsyncOpArgs
		{
			public List<long> Ids;
			public long TargetId;
		}

		/// <summary>
		/// A value of zero or less means the user is not saved yet; it becomes the stored row's ID
		/// after the first save.
		/// </summary>
		public long UserID { get; internal set; }

		/// <summary>
		/// Whole user table loaded by the worker; it is shared by saving, locking and the admin
		/// checks.
		/// </summary>
		private Users users;
		private TelriNoTable groupsJoinUserID;
		/// <summary>
		/// Row being edited; it stays null for a new user until the first save, or when the ID is
		/// not found.
		/// </summary>
		private DataRow currentRow;

		/// <summary>
		/// The default of -1 opens the window for a new user.
		/// </summary>
		public UserWindow(long _UserID = -1)
		{
			UserID = _UserID;

			InitializeComponent();
			// Loading starts from this handler; btnSave_Click raises SourceInitialized again after
			// creating a user, which reloads everything.
			SourceInitialized += UserWindow_SourceInitialized;
		}

		private void UserWindow_SourceInitialized(object sender, EventArgs e)
		{
			// The admin combo box is set and parsed as the strings "true" and "false" elsewhere in
			// this window.
			cbiAdmin.Tag = "true";
			cbiUser.Tag = "false";

			BeginFetchData();
			// This runs before the fetch finishes, so the captions first show only a space; the
			// text-changed handlers update them once the fields are filled.
			UpdateCaptions();
		}

		private void tbForename_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			UpdateCaptions();
		}

		private void tbSurname_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			UpdateCaptions();
		}

		private void BeginFetchData()
		{
			// UserID is the worker argument that GetUserTable casts back to long; waitControl is
			// passed along for the wait.
			Async.RunAsyncWait(GetUserTable, FinishFetchData, UserID, null, null, waitControl);
		}

		private void GetUserTable(object sender, DoWorkEventArgs e)
		{
			// Header
			long userId = (long)e.Argument;
			AsyncData RetVal = new AsyncData();

			// Open all table
			RetVal.Users = new Users();
			RetVal.GroupJoinUserID = Groups.GetByUserId(userId);

			e.Result = RetVal;
		}

		private void FinishFetchData(object sender, RunWorkerCompletedEventArgs e)
		{
			// Parse
			AsyncData result = e.Result as UserWindow.AsyncData;
			// These fields stay null until this completion runs, so the save, lock and group
			// handlers depend on it.
			users = result.Users;
			groupsJoinUserID = result.GroupJoinUserID;

			// New user
			if (UserID <= 0)
			{
				// With no password yet, the new-password checkbox is hidden until the first save
				// makes it visible again.
				cbIsGodModeEnabled.SelectedValue = "false";
				cbDisableLock.Visibility = Visibility.Collapsed;
				return;
			}

			// Existing user
			currentRow = users.FindByID(UserID);

			// Groups
			lvGroups.DataContext = groupsJoinUserID.DefaultView;

			// Fill it
			if (currentRow == null)
				return;

			// Reached only when the ID was found; otherwise currentRow stays null and the fields
			// stay empty.
			tbCaption.Text = currentRow.Field<string>("Caption");
			tbForename.Text = currentRow.Field<string>("Forename");
			tbSurname.Text = currentRow.Field<string>("Surname");
			tbTitel.Text = currentRow.Field<string>("Title");
			// After btnLock_Click sets Salt to DBNull, this checkbox becomes enabled so that a new
			// password can be set.
			cbDisableLock.IsEnabled = currentRow.IsNull("Salt");

			if (currentRow.Field<bool>("GenderIsFemale"))
				rbtnMrs.IsChecked = true;
			else
				rbtnMr.IsChecked = true;

			// Read as nullable, so a database null counts as not admin.
			bool? god = currentRow.Field<bool?>("IsGodModeEnabled");
			cbIsGodModeEnabled.SelectedValue = god == true ? "true" : "false";

			// For an admin, locking is blocked unless another admin with a non-empty Salt exists.
			// Example: two admins where the other has no Salt gives hasMore false, and btnLock is
			// disabled.
			if (god == true)
			{
				// Check that there is at least one more admin
				DataRow[] admins = users.FindByColumn<bool>("IsGodModeEnabled", true);
				bool hasMore = false;

				foreach (DataRow r in admins)
				{
					// It's us, skip
					if (r.Equals(currentRow))
						continue;

					// Check for lock
					if (!string.IsNullOrEmpty(r.Field<string>("Salt")))
						hasMore = true;
				}

				// No more admins - block locking
				if (!hasMore)
					btnLock.IsEnabled = false;
			}
		}

		private void UpdateCaptions()
		{
			lblFullName.Content = tbForename.Text + " " + tbSurname.Text;
			Title = "Eigenschaften von " + tbForename.Text + " " + tbSurname.Text;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void cbIsGodModeEnabled_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// SelectionChanged can fire while the XAML is still loading, before these elements are
			// assigned.
			if (lvGroups == null || cbIsGodModeEnabled == null || cbIsGodModeEnabled.SelectedValue == null)
				return;

			bool god = bool.Parse(cbIsGodModeEnabled.SelectedValue.ToString());
			// Group membership can't be edited while admin is selected.
			lvGroups.IsEnabled = !god;
		}

		/// <summary>
		/// Loader handed to ItemPickerWindow; it returns all groups, with the view filtered to hide
		/// the given IDs. Example: dropIds 3 and 7 build " ID NOT IN (3, 7)", while no IDs leave
		/// the view unfiltered.
		/// </summary>
		public static DataTable FetchGroups(params long[] dropIds)
		{
			// Fetch groups
			Groups tbl = new Groups();

			// Create filter
			string filter = string.Empty;

			foreach (long dropId in dropIds)
				filter += string.Format("{0}, ", dropId);

			if (filter != string.Empty)
			{
				// Substring removes the trailing ", " left by the loop.
				filter = string.Format(" ID NOT IN ({0})", filter.Substring(0, filter.Length - 2));
				tbl.DefaultView.RowFilter = filter;
			}

			// Return
			return tbl;
		}

		private void btnAddGroup_Click(object sender, RoutedEventArgs e)
		{
			// Memberships need the user's stored ID, which exists only after the first save.
			if (UserID <= 0)
			{
				MessageBox.Show("Bitte klicken Sie erstmalig auf \"Übernehmen\", um diese Funktion zu aktivieren", "Speichern erforderlich", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			// Prepare
			DataView lvGroupsDataView = lvGroups.DataContext as System.Data.DataView;
			// Groups already listed are passed to the picker so they are not offered again.
			List<long> dropIds = new List<long>();

			foreach (DataRowView drv in lvGroupsDataView)
				dropIds.Add(drv.Row.Field<long>("ID"));

			// Open picker
			ItemPickerWindow ipw = new ItemPickerWindow(FetchGroups, dropIds.ToArray());
			bool? result = ipw.ShowDialog();

			// Check for failure
			if (!result.HasValue || !result.Value || ipw.SelectedItems == null || ipw.SelectedItems.Count <= 0)
				return;

			// Create Ids
			List<long> selGroupIds = new List<long>();

			// Each item's Data is a DataRow from the table that FetchGroups built.
			foreach (TaldaRio.WPF.UI.SelectionItem item in ipw.SelectedItems)
			{
				DataRow row = item.Data as DataRow;
				selGroupIds.Add(row.Field<long>("ID"));
			}

			// Release the picker
			ipw = null;

			// Async to Groups
			Async.RunAsyncWait(
				delegate(object ss, DoWorkEventArgs ee)
				{
					AsyncOpArgs args = ee.Argument as AsyncOpArgs;

					// Memberships are reloaded inside the worker, so the duplicate check below
					// sees the stored state and not only the list view.
					TelriNoTable table = GroupUser.GetByUserId(args.TargetId);
					List<DataRow> rows = new List<DataRow>();

					// Iterate 
					foreach (long selGroupId in args.Ids)
					{
						// Only groups not yet linked get a new row, and only those new rows are
						// passed to Save.
						if (table.FindByColumn<long>("Group_ID", selGroupId).Length == 0)
						{
							DataRow newR = table.NewRow();

							newR["Group_ID"] = selGroupId;
							newR["User_ID"] = args.TargetId;

							table.Rows.Add(newR);
							rows.Add(newR);
						}
					}

					// Save
					table.Save(rows.ToArray());

					// Fetch for ending
					ee.Result = Groups.GetByUserId(args.TargetId);
				}, 
				delegate(object sss, RunWorkerCompletedEventArgs eee)
				{
					// Both add and drop finish by swapping in the group list fetched by the
					// worker.
					TelriNoTable tbl = eee.Result as TelriNoTable;

					// Refresh Group window
					Helpers.RefreshGroupWindow(selGroupIds.ToArray());

					// Refresh listview
					lvGroups.DataContext = tbl.DefaultView;
				}, 
				new AsyncOpArgs { Ids = selGroupIds, TargetId = UserID }, 
				waitControl: waitControl);
		}

		private void btnDropGroup_Click(object sender, RoutedEventArgs e)
		{
			// An empty selection does nothing and starts no worker.
			if (lvGroups.SelectedItems.Count == 0)
				return;

			List<long> GroupIds = new List<long>();

			foreach(object obj in lvGroups.SelectedItems)
			{
				// Only row views carry a group ID; any other item is skipped.
				if (obj is DataRowView)
				{
					DataRowView drv = obj as DataRowView;
					GroupIds.Add(drv.Row.Field<long>("ID"));
				}
			}

			Async.RunAsyncWait(
				delegate(object ss, DoWorkEventArgs ee)
				{
					AsyncOpArgs args = ee.Argument as AsyncOpArgs;
					List<DataRow> changedRows = new List<DataRow>();
					TelriNoTable table = GroupUser.GetByUserId(args.TargetId);

					foreach (long id in args.Ids)
					{
						// Every membership row for each chosen group is marked Deleted and
						// collected, so Save writes just those deletions.
						foreach (DataRow row in table.FindByColumn<long>("Group_ID", id))
						{
							row.Delete();
							changedRows.Add(row);
						}
					}

					// Save
					table.Save(changedRows.ToArray());

					// Fetch for ending
					ee.Result = Groups.GetByUserId(args.TargetId);
				}, 
				delegate(object sss, RunWorkerCompletedEventArgs eee)
				{
					TelriNoTable tbl = eee.Result as TelriNoTable;

					// Refresh Group window
					Helpers.RefreshGroupWindow(GroupIds.ToArray());

					// Refresh listview
					lvGroups.DataContext = tbl.DefaultView;
				}, 
				new AsyncOpArgs { Ids = GroupIds, TargetId = UserID }, 
				waitControl: waitControl);
		}

		private void lvGroups_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Check row
			object obj = ((FrameworkElement)e.OriginalSource).DataContext;

			// A click on a header or empty space yields no DataRowView and is ignored.
			if (!(obj is DataRowView))
				return;

			Helpers.ShowGroupWindow(((DataRowView)obj).Row.Field<long>("ID"));
		}

		/// <summary>
		/// Reloads only the group list on a worker and rebinds lvGroups; the user fields are left
		/// alone.
		/// </summary>
		public void RefreshGroups()
		{
			Async.RunAsyncWait(
				delegate(object ss, DoWorkEventArgs ee)
				{
					ee.Result = Groups.GetByUserId((long)ee.Argument);
				},
				delegate(object sss, RunWorkerCompletedEventArgs eee)
				{
					lvGroups.DataContext = (eee.Result as TelriNoTable).DefaultView;
				}, UserID, waitControl: waitControl);
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// Save runs first; closing depends on whether that save went through.
			btnSave_Click(sender, e);
			// A cancelled password dialog aborts the save: a new user still has no ID, an existing
			// user still has the new-password box ticked.
			if (UserID <= 0 || cbDisableLock.IsChecked == true)
				return;
			Close();
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			// New user: a password is required before any row is created; cancelling the dialog
			// stores nothing.
			if (UserID <= 0)
			{
				// Open password box
				UserPasswordDialog upd = new UserPasswordDialog();
				upd.Owner = this;
				bool? result = upd.ShowDialog();

				if (!result.HasValue || !result.Value)
					return;

				// Prepare a new row
				currentRow = users.NewRow();

				// Password salt
				currentRow["Salt"] = upd.Salt;

				// Save them according to editor
				currentRow["GenderIsFemale"] = rbtnMrs.IsChecked.HasValue && rbtnMrs.IsChecked.Value;
				currentRow["Caption"] = tbCaption.Text;
				currentRow["Surname"] = tbSurname.Text;
				currentRow["Forename"] = tbForename.Text;
				currentRow["Title"] = tbTitel.Text;
				// The combo box value is the string "true" or "false", so bool.Parse reads it.
				currentRow["IsGodModeEnabled"] = bool.Parse(cbIsGodModeEnabled.SelectedValue.ToString());

				// Assign
				users.Rows.Add(currentRow);
				// After Save, the row's ID field is read as the new UserID.
				users.Save(currentRow);

				// Refresh caller
				Helpers.RefreshAccessManagementWindow();

				// Assign UniqueID
				UserID = currentRow.Field<long>("ID");
				// Raising SourceInitialized again reruns the fetch; UserID is now positive, so the
				// window reloads as an existing user and currentRow is taken from the fresh table.
				OnSourceInitialized(e);

				cbDisableLock.Visibility = Visibility.Visible;
			}
			else
			{
				// Set a new password if requested
				if (cbDisableLock.IsChecked.HasValue && cbDisableLock.IsChecked.Value)
				{
					// Open password box
					UserPasswordDialog upd = new UserPasswordDialog();
					upd.Owner = this;
					bool? result = upd.ShowDialog();

					if (!result.HasValue || !result.Value)
						return;

					// The new Salt replaces the old one; the checkbox is then cleared and
					// disabled, because Salt is no longer null.
					currentRow["Salt"] = upd.Salt;

					// Reset
					cbDisableLock.IsChecked = false;
					cbDisableLock.IsEnabled = currentRow.IsNull("Salt");
				}

				// Save
				currentRow["Caption"] = tbCaption.Text;
				currentRow["Surname"] = tbSurname.Text;
				currentRow["Forename"] = tbForename.Text;
				currentRow["Title"] = tbTitel.Text;
				currentRow["GenderIsFemale"] = rbtnMrs.IsChecked.HasValue && rbtnMrs.IsChecked.Value;
				// All fields are written before the admin check, so a rejected revoke only reverts
				// this one column.
				currentRow["IsGodModeEnabled"] = bool.Parse(cbIsGodModeEnabled.SelectedValue.ToString());

				// Verify that god mode always reacheable
				if (!bool.Parse(cbIsGodModeEnabled.SelectedValue.ToString()))
				{
					// Check that there is at least one more admin
					DataRow[] admins = users.FindByColumn<bool>("IsGodModeEnabled", true);
					// Only other admins with a non-empty Salt count; locked admins don't keep
					// admin access reachable.
					bool hasMore = false;

					foreach (DataRow r in admins)
					{
						// It's us, skip
						if (r.Equals(currentRow))
							continue;

						// Check for lock
						if (!string.IsNullOrEmpty(r.Field<string>("Salt")))
							hasMore = true;
					}

					// No more admins - block to revoke god mode
					if (!hasMore)
					{
						MessageBox.Show("Dieser Benutzer war/ist der einzige Administrator. " + 
										"Deshalb muss er Administrator bleiben, bis ein anderer verfügbar ist. " + 
										"Das entsprechende Feld wurde ignoriert.", "Administrator erforderlich", 
										MessageBoxButton.OK, MessageBoxImage.Asterisk);
						// The flag is restored while the other edits are still saved below.
						currentRow["IsGodModeEnabled"] = true;
					}
				}


				// Save
				users.Save(currentRow);

				// Refresh caller
				Helpers.RefreshAccessManagementWindow();
			}
		}

		private void btnLock_Click(object sender, RoutedEventArgs e)
		{
			// Only the No answer cancels; Yes clears the password.
			if (MessageBox.Show("Möchten Sie werklich den Benutzer sperren und sein Kennwort löschen?", "Bestätigung erforderlich", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				return;

			// A null Salt marks the user as locked; the checkbox is then re-enabled so a new
			// password can be set.
			currentRow["Salt"] = DBNull.Value;
			users.Save(currentRow);
			cbDisableLock.IsEnabled = currentRow.IsNull("Salt");

			Helpers.RefreshAccessManagementWindow();
		}
	}
}
