// Stand-in for the outside library CalroVex.LightlistView (not available): the printable variant of
// LightListView; src only uses what it inherits.
namespace CalroVex.LightlistView
{
    public class PrintableLightListView : LightListView
    {
    }
}
