using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>Error Handler that uses an ErrorProvider</summary>
	public class WinFormsErrorHandler : ErrorHandler
	{
		/// <summary>Initializes a new instance.</summary>
		/// <param name="errorProvider">The error provider.</param>
		public WinFormsErrorHandler(ErrorProvider errorProvider)
		{
			_errorProvider = errorProvider;
			// The controls-in-error list is given this same provider instance.
			base.ControlsInError = new WinFormsControlsInError { ErrorProvider = errorProvider };
		}

		#region Implementation

		private readonly ErrorProvider _errorProvider;

		/// <summary>sets an error on the control</summary>
		/// <param name="control">control to put error on</param>
		/// <param name="tooltipMessage">tooltip error message</param>
		private void SetError(System.Windows.Forms.Control control, string tooltipMessage)
		{
			// With no provider, neither the error icon nor the controls-in-error list changes.
			if (_errorProvider != null)
			{
				_errorProvider.SetError(control, tooltipMessage);
				// The control is registered under its Name; ClearError removes it by the same
				// Name.
				ControlsInError.AddControlInError(control.Name, control);
			}
		}

		/// <summary>clears an error on the control</summary>
		/// <param name="control">control to clear error on</param>
		private void ClearError(System.Windows.Forms.Control control)
		{
			if (_errorProvider != null)
			{
				// A null message makes ErrorProvider remove the error icon from the control.
				_errorProvider.SetError(control, null);
				ControlsInError.RemoveControlInError(control.Name);
			}
		}

		#endregion
	}
}
