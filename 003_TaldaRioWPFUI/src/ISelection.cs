namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// Marks the selection lists (single, stylized, multiple, wrapped): rows of a DataTable become
    /// SelectionItems, a filter narrows what is shown, and changes are announced.
    /// </summary>
    public interface ISelection
    {
    }
}
