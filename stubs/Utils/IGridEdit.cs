// Stand-in for the outside library CalroVex.Utils (not available): a WPF grid of editable cells whose values
// are held as one '|'-separated text.
using System.Windows;

namespace CalroVex.Utils
{
    public interface IGridEdit
    {
        event RoutedEventHandler CellChanged;
        event RoutedEventHandler GridSizeChanged;

        string DefaultValue { set; }
        string Text { get; set; }
        int GetCellCount { get; }

        object GetCell(int index);
        int CellNumberFromCell(object cell);
    }
}
