// Stand-in for the outside library CalroVex.Misc.CustomControls (not available): shows a current value with its units.
using System.Drawing;
using System.Windows.Forms;

namespace CalroVex.Misc.CustomControls
{
    public class RangerControl : Control
    {
        public RangerControl()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>Stores the value and units and shows them as "value units".</summary>
        public void SetCurrentValue(float value, string units)
        {
            Text = string.IsNullOrEmpty(units) ? value.ToString() : value.ToString() + " " + units;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }
}
