/*
 * Code-behind for a ResourceDictionary of styles; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace RENRAFEN
{
    public partial class BasicStyle : ResourceDictionary
    {
        public BasicStyle()
        {
            InitializeComponent();
        }
    }
}
