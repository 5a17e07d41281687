/*
 * Adapts ScalarFormControlsInError to WinForms. The object-typed overrides cast to Control and
 * forward to the Control overloads, which set or clear the ErrorProvider message and record the
 * control by its Name. When no ErrorProvider is assigned, setting and clearing do nothing, not
 * even the tracking. HasControlsInError counts only visible controls.
 */
using System.Windows.Forms;
using CalroVex.CommonComponents.General;

namespace CalroVex.CommonComponents.FormHelper
{
    class WinFormsControlsInError : ScalarFormControlsInError
    {
        #region ErrorProvider

        private ErrorProvider _errorProvider;
        public ErrorProvider ErrorProvider
        {
            get
            {
                return _errorProvider;
            }
            set
            {
                _errorProvider = value;
            }
        }
        
        #endregion

        #region base overrides

        /// <summary>
        /// True only if at least one tracked entry is a Control whose Visible is true. An error on
        /// a control that has since been hidden does not count.
        /// </summary>
        public override bool HasControlsInError
        {
            get
            {
                bool controlsInError = false;
                if (ControlsInError != null &&
                    ControlsInError.Count > 0)
                {
                    foreach (string name in ControlsInError.Keys)
                    {
                        Control control = ControlsInError[name] as Control;
                        if (control != null && 
                            control.Visible == true)
                        {
                            controlsInError = true;
                            break;
                        }
                    }
                }
                return controlsInError;
            }
        }

        /// <summary>
        /// Arguments that are not a Control are ignored.
        /// </summary>
        public override void SetError(object control, string tooltipMessage)
        {
            Control windowsControl = control as Control;
            if (windowsControl != null)
            {
                // windowsControl is typed Control, so this call picks the Control overload instead
                // of recursing.
                SetError(windowsControl, tooltipMessage);
            }
        }

        public override void ClearError(object control)
        {
            Control windowsControl = control as Control;
            if (windowsControl != null)
            {
                ClearError(windowsControl);
            }
        }

        #endregion 

        #region methods

        public void SetError(Control control, string tooltipMessage)
        {
            if (_errorProvider != null)
            {
                _errorProvider.SetError(control, tooltipMessage);
                // The control is tracked under control.Name.
                AddControlInError(control.Name, control);
            }
        }

        public void ClearError(Control control)
        {
            if (_errorProvider != null)
            {
                // Passing null to SetError removes the error icon for that control.
                _errorProvider.SetError(control, null);
                RemoveControlInError(control.Name);
            }
        }

        #endregion
    }
}
