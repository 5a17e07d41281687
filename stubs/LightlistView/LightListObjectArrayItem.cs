// Stand-in for the outside library CalroVex.LightlistView (not available): a LightListView row holding
// a fixed number of column values.
using System;

namespace CalroVex.LightlistView
{
    public class LightListObjectArrayItem : IObjectList
    {
        private readonly object[] _data;

        public LightListObjectArrayItem(int columns)
        {
            if (columns < 0) throw new ArgumentOutOfRangeException(nameof(columns));
            _data = new object[columns];
            ImageIndex = -1;
        }

        /// <summary>Index in the list's SmallImageList of the row's expander image; -1 for none.</summary>
        public int ImageIndex { get; set; }

        public void SetData(int column, object value)
        {
            if (column < 0 || column >= _data.Length) throw new ArgumentOutOfRangeException(nameof(column));
            _data[column] = value;
        }

        public object GetColumnObjectData(int column)
        {
            return column >= 0 && column < _data.Length ? _data[column] : null;
        }

        public bool SetColumnObjectData(int column, object value)
        {
            if (column < 0 || column >= _data.Length) return false;
            _data[column] = value;
            return true;
        }

        public override string ToString()
        {
            return Convert.ToString(GetColumnObjectData(0)) ?? string.Empty;
        }
    }
}
