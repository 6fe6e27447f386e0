/*
 * Loads the VAT table on a background worker, binds it to the grid once the worker completes, and
 * enables Save only when that table exists and has unsaved changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JB;
using JB.Collections;
using JB.Threading;
using RENRAFEN.Modules.Billing.Internal;
using System.ComponentModel;

namespace RENRAFEN.Modules.Billing.Pages
{
	/// <summary>
	/// Interaktionslogik für VATPage.xaml
	/// </summary>
	public partial class VATPage :Page
	{
		VATs VATs;
		
		public VATPage ()
		{
			InitializeComponent();
			Loaded+=new RoutedEventHandler(VATPage_Loaded);
		}

		void VATPage_Loaded(object sender, RoutedEventArgs e)
		{
			Async.Run(delegate(object ss,DoWorkEventArgs ee){ee.Result=new VATs(false);}
			,delegate(object sss,RunWorkerCompletedEventArgs eee){
				VATs=(VATs)eee.Result;
				VATSLoaded();
			});
			UserSecurity.SetUIAccess(this, "AllowVATManagement");
		}
		void VATSLoaded()
		{
			dGrid.DataContext = VATs.DefaultView;
		}
		
		private void SaveCommand_Executed (object sender, ExecutedRoutedEventArgs e)
		{
			VATs.Save();
		}
		/// <summary>
		/// VATs is null until the load completes, so saving stays disabled before then.
		/// </summary>
		private void SaveCommand_CanExecute (object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute=VATs != null && VATs.UnsavedChanges;
		}
	}
}
