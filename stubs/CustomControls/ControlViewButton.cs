// Stand-in for the outside library CalroVex.Misc.CustomControls (not available): a button that shows a value
// through a primary control and its units through a units control; its (inherited) ContextMenu opens on a right click.
using System.Windows.Forms;

namespace CalroVex.Misc.CustomControls
{
    public class ControlViewButton : Button
    {
        public enum ControlViewButtonType
        {
            Standard,
            ValueButton
        }

        public ControlViewButton()
        {
        }

        public ControlViewButton(ControlViewButtonType buttonType, Control primaryControl, Control unitsControl)
        {
            ButtonType = buttonType;
            PrimaryControl = primaryControl;
            UnitsControl = unitsControl;
        }

        /// <summary>A ValueButton shows the value as its own Text.</summary>
        public ControlViewButtonType ButtonType { get; set; }

        /// <summary>Control that shows the value (may be null).</summary>
        public Control PrimaryControl { get; set; }

        /// <summary>Control that shows the units (may be null).</summary>
        public Control UnitsControl { get; set; }
    }
}
