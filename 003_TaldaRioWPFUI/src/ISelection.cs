using System.Data;
using System.Windows.Controls;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// What the selection lists (single, stylized, multiple, wrapped) have in common: rows of a
    /// DataTable become SelectionItems, a filter narrows what is shown, and changes are announced.
    /// </summary>
    public interface ISelection
    {
        Orientation Orientation { get; set; }

        void BindData(DataTable Table, string TextColumnName, string HtmlColorColumnName = "");

        void ApplyFilter();

        void OnSelectionChange();
    }
}
