// Stand-in for the outside library CalroVex.LightlistView (not available): a control a LightListView column
// shows over a cell to edit it; it raises EditComplete with the key that ended the edit (Escape cancels,
// Enter/Tab or null args, e.g. on lost focus, commit).
using System.Windows.Forms;

namespace CalroVex.LightlistView
{
    public interface IInplaceEditor
    {
        bool Initialized { get; set; }
        object Value { get; set; }
        bool UsesColumnTextFormat { get; }
        Control Control { get; }
        bool CanEdit { get; }

        event KeyEventHandler EditComplete;
    }
}
