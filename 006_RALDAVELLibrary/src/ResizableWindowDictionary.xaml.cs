/*
 * Code-behind for a XAML resource dictionary; the constructor loads its markup through the
 * generated InitializeComponent.
 */
using System.Windows.Automation;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Interop;

namespace RALDAVEL.Library
{
    public partial class ResizableWindowDictionary : ResourceDictionary
    {
        public ResizableWindowDictionary()
        {
            InitializeComponent();
        }
    }
}
