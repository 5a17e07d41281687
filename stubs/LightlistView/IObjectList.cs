// Stand-in for the outside library CalroVex.LightlistView (not available): one row of a LightListView,
// giving (and optionally taking) the value of each column.
namespace CalroVex.LightlistView
{
    public interface IObjectList
    {
        object GetColumnObjectData(int column);
        bool SetColumnObjectData(int column, object value);
    }
}
