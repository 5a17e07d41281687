namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>Error handler base class</summary>
	public class ErrorHandler
	{
		/// <summary>Get/protected set the controls in error object</summary>
		public ScalarFormControlsInError ControlsInError { get; protected set; }

		/// <summary>Gets a value indicating whether there are controls in error.</summary>
		public bool HasControlsInError
		{
			get
			{
				// A null ControlsInError counts as having no controls in error.
				return ControlsInError != null && ControlsInError.HasControlsInError;
			}
		}
	}
}
