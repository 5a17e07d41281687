namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>Assigns a unique number for each catch and notification location
	/// in the UserControls. </summary>
	/// <remarks>
	/// The unique number made if an exception occurs
	/// in our code.  The number can be found in the log file. You will
	/// see the number incrimented for each UserControl.
	/// </remarks>
	internal class NotificationNumber
	{
		//----- Messages used by common components UserControls.-----
		    
		/// <summary>Control lost focus.</summary>
		public const ushort ControlLostFocusFail = 14450;
		/// <summary>Control text changed.</summary>
		public const ushort ControlTextChangedFail = 14451;
		/// <summary>Text box keyup fail.</summary>
		public const ushort TextBoxKeyUpFail = 14452;
		/// <summary>On idle timer tick.</summary>
		public const ushort OnIdleTickFail = 14453;
		/// <summary>Text button click.</summary>
		public const ushort TextFileLoadButtonClickFail = 14454;
		/// <summary>Path lookup button clicked.</summary>
		public const ushort PathLookupButtonClickFail = 14455;
		/// <summary>Radio button checked.</summary>
		public const ushort RadioButtonCheckedFail = 14456;
		/// <summary>Equation edit control lost focus.</summary>
		public const ushort EquationEditFocusLostFail = 14457;
		/// <summary>Grid Edit grid size changed.</summary>
		public const ushort GridEditGridSizeChangedFail = 14458;
		/// <summary>Grid Edit control cell changed.</summary>
		public const ushort GridEditCellChangedFail = 14459;
		/// <summary>Selector index changed.</summary>
		public const ushort SelectorSelectionChangedFail = 14460;
		/// <summary>Scalar changed event.</summary>
		public const ushort ScalarChangedFail = 14461;
		/// <summary>Menu item clicked.</summary>
		public const ushort MenuItemClickFail = 14462;
		/// <summary>Up Down control value changed.</summary>
		public const ushort UpDownValueChangedFail = 14463;
		/// <summary>Control key press fail.</summary>
		public const ushort ControlKeyPressFail = 14464;
		/// <summary>Check box checked.</summary>
		public const ushort CheckBoxCheckedFail = 14465;
		/// <summary>Control tool tip opening.</summary>
		public const ushort ControlToolTipOpeningFail = 14466;
		/// <summary>Data set to control fail.</summary>
		public const ushort DataToControlFail = 14467;
		/// <summary>Control set to data fail.</summary>
		public const ushort ControlToDataFail = 14468;
		/// <summary>Initialize control fail.</summary>
		public const ushort InitializeControlFail = 14469;
		/// <summary>Update control fail.</summary>
		public const ushort UpdateControlFail = 14470;
		/// <summary>Set/Clear ToolTip fail.</summary>
		public const ushort GetToolTipFail = 14471;
		/// <summary>Slider value change fail.</summary>
		public const ushort SliderValueChangedFail = 14472;
		/// <summary>User scalar deleted (results log).</summary>
		public const ushort UserScalarDelete = 14473;
		/// <summary>All user scalars deleted (results log).</summary>
		public const ushort UserScalarDeleteAll = 14474;
		/// <summary>User scalars loaded (results log).</summary>
		public const ushort UserScalarLoad = 14475;
	}
}
