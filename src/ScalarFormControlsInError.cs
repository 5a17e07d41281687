using System;
using System.Collections;

namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>Maintains a list of controls in error</summary>
	public abstract class ScalarFormControlsInError
	{
		/// <summary>
		/// Keyed by control name, so there is one entry per name. It is created on first use by
		/// ControlsInError.
		/// </summary>
		private Hashtable _controlsInError;

		/// <summary>raised when the error list changed</summary>
		public event EventHandler ControlsInErrorChanged;

		/// <summary>Gets false if there are no controls in error</summary>
		public abstract bool HasControlsInError
		{ get; }

		/// <summary>Sets an error messages on a control</summary>
		/// <param name="control">control to set the error on</param>
		/// <param name="tooltipMessage">message to show when the mouse hovers over the control</param>
		public abstract void SetError(object control, string tooltipMessage);

		/// <summary>Clears error on a control</summary>
		/// <param name="control">control to clear the error on</param>
		public abstract void ClearError(object control);

		/// <summary> Is control in the list?</summary>
		public bool IsControlInError(string controlName)
		{
			// A null name throws, because Hashtable rejects null keys.
			return ControlsInError.Contains(controlName);
		}

		/// <summary>Adds a control to the list</summary>
		/// <param name="controlName">name of control</param>
		/// <param name="control">control to add</param>
		public void AddControlInError(string controlName, object control)
		{
			// A repeated name keeps the first control and raises no event.
			if (!ControlsInError.Contains(controlName))
			{
				ControlsInError.Add(controlName, control);
				OnControlsInErrorChanged();
			}
		}
		
		/// <summary>Removes a control from the list</summary>
		/// <param name="controlName">name of control</param>
		public void RemoveControlInError(string controlName)
		{
			// Removing an unknown name does nothing and raises no event.
			if (ControlsInError.Contains(controlName))
			{
				ControlsInError.Remove(controlName);
				OnControlsInErrorChanged();
			}
		}

		/// <summary>Hash of Controls</summary>
		protected Hashtable ControlsInError
		{
			get
			{
				if (_controlsInError == null)
				{
					_controlsInError = new Hashtable();
				}
				return _controlsInError;
			}
		}
		
		/// <summary>raises to notify the ControlsInError changed event</summary>
		private void OnControlsInErrorChanged()
		{
			// Raised only when an entry was actually added or removed.
			if (ControlsInErrorChanged != null)
			{
				ControlsInErrorChanged(this, EventArgs.Empty);
			}
		}
	}
}
