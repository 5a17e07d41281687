// Stand-in for the outside library CalroVex.LightlistView (not available): one column of a LightListView.
using System.Collections;
using System.Drawing;

namespace CalroVex.LightlistView
{
    public class LightListViewHeader
    {
        internal LightListViewHeader(string title, int width, bool visible, int dataIndex, IComparer comparer,
                                     StringFormat format, IInplaceEditor editor)
        {
            Title = title;
            Width = width;
            Visible = visible;
            DataIndex = dataIndex;
            Comparer = comparer;
            Format = format;
            Editor = editor;
            HeaderTextAlignment = StringAlignment.Center;
        }

        public StringAlignment HeaderTextAlignment { get; set; }

        internal string Title { get; }
        internal int Width { get; }
        internal bool Visible { get; }
        /// <summary>Column number passed to IObjectList.GetColumnObjectData/SetColumnObjectData.</summary>
        internal int DataIndex { get; }
        internal IComparer Comparer { get; }
        internal StringFormat Format { get; }
        internal IInplaceEditor Editor { get; }
    }
}
