using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.FormHelper.ScalarView;
using CalroVex.Misc.CustomControls.XAMLDialogTreeControl;
using CalroVex.Utils;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.CommonComponents.ResultsHandler;
using static CalroVex.Utils.MainApp;

namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>
	/// A helper class for controlling a Windows Form through exchange of scalar
	/// data with associated controls.
	/// </summary>
	public class WPFScalarFormControlHelper : CScalarFormControlHelper, IScalarFormControlHelper
	{
		#region Constants

		/// <summary>
		/// Compared with the text box's Name as written, not lowercased. This box gets an
		/// OpenFileDialog; any other box gets a SaveFileDialog.
		/// </summary>
		private const string LoadBoxName = "Link_ProcedureCreepFilePath_E";

		/// <summary>
		/// Name of the master panel inside user controls.
		/// </summary>
		private const string MasterPanelName = "MasterPanel";
		#endregion

		#region Delegates

		/// <summary>
		/// Delegate to handle scalars changing on another non-UI thread.
		/// </summary>
		protected delegate void VariableChangedDelegate(VariableEventArgs e);

		#endregion

		// Used to pass into a xaml user control to have them intialize themselves
		// including the data, to avoid the initialization overhead in the main form.
		public RoutedEventHandler FilePathButtonClick = null;
		public RoutedEventHandler FilePathClearButtonClick = null;
		public RoutedEventHandler TemplateButtonClick = null;

		#region Class scope variables

		/// <summary>
		/// Used to track how many controls are linked in case the form
		/// is sparse since some controls might be there to format
		/// the display.
		/// </summary>
		public int ControlsLinked;

		private WpfScalarGridEditHelper GridEditHelper { get; set; }

		internal WpfControlsInError ErrorHandler { get; private set; }

		// Used to register controls not in a form when attaching a scalar to a control
		private Dictionary<object, FrameworkElement> _scalarControls = new Dictionary<object, FrameworkElement>();


		#endregion

		#region Constructor, initialization, dispose

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="scalars">Pool of scalars for the form</param>
		/// <param name="variablesHandler">Used to convert display format to internal scalar format</param>
		/// <param name="preferences">Preferences to be used for converting display format to internal scalar format</param>
		/// <param name="limits">Used to provided the allowable ranges on numeric values</param>
		/// <param name="scalarsEditable">Used to limit editability of numeric values to specified scalar ids</param>
		/// <param name="viewType">View type for scalars editable</param>
		/// <param name="parent">Used to check if parent control must be invoked in change processing</param>
		public WPFScalarFormControlHelper(ScalarPool scalars, IVariablesHandler variablesHandler, IVariablePreferences preferences, List<ILimitsPool> limits, IScalarsEditable scalarsEditable, int viewType, System.Windows.Forms.Control parent)
			: base(scalars, variablesHandler, preferences, limits, scalarsEditable, viewType, parent)
		{
			// The same WpfControlsInError instance is also the base ControlsInError, so errors
			// recorded through either reference are shared.
			ErrorHandler = new WpfControlsInError();
			ControlsInError = ErrorHandler;
			GridEditHelper = new WpfScalarGridEditHelper(this);
		}

		#endregion

		#region Data exchange methods

		#region Scalar to control

		/// <summary>
		/// Load a scalar's value into a text block.
		/// </summary>
		/// <param name="control">Output control</param>
		/// <param name="scalar">Scalar to display</param>
		/// <param name="variable">Variable to use to format display</param>
		/// <param name="descriptor">Descriptor on the control specifying what to do</param>
		private void ScalarToTextBlock(TextBlock control, Scalar scalar, IVariableDisplay variable, char descriptor)
		{
			if (descriptor == 'r') // reserved Helium Id
			{
				string helium = MakeValueText(scalar, variable);
				// Pads with leading zeros only when the text is 7 to 11 characters long, bringing
				// it to 12. Shorter or longer text is left as is, so "1234567" becomes
				// "000001234567".
				while (helium.Length > 6 && helium.Length < 12)
				{
					helium = "0" + helium;
				}
				control.Text = helium;
			}
			else if (descriptor == 'd')
			{
				// 'd' text is written through FieldPatcher only from InitializeControl.
				// DataToControl skips 'd' TextBlocks, so they are not refreshed on later scalar
				// changes.
				FieldPatcher.Patch(control, scalar, variable);
			}
			else if (descriptor == 'u')
			{
				// 'u' text comes from the variable via MakeText, not from the scalar's value.
				control.Text = MakeText(variable, descriptor);
			}
			else
			{
				control.Text = MakeValueText(scalar, variable);
			}
		}

		#endregion

		#region Control to scalar

		#endregion

		#endregion

		#region Attach scalar to control

		/// <summary>
		/// Used to attach a scalar to a control by matching the name of the control.
		/// </summary>
		/// <param name="name">Name of control which encodes a reference to a scalar.</param>
		/// <param name="control">This is where to actually store the reference.</param>
		/// <param name="errorMessage">Accumulated error message in case there are problems resolving the reference to a scalar</param>
		/// <returns>The appended error message</returns>
		private string AttachScalarToControl(string name, FrameworkElement control, string errorMessage)
		{
			bool found = false;

			if (name.StartsWith(GuidText))
			{
				found = AttachScalarGuidControl(name, control, ref errorMessage);
			}
			else if (name.StartsWith(LinkText))
			{
				found = AttachScalarLinkControl(name, control, ref errorMessage);
			}
            else if (name.StartsWith(IndirectLinkText))
            {
                found = AttachScalarIndirectControl(name, control, ref errorMessage);
            }

			// found is true only when one of the three prefixes matched and the scalar resolved.
			// Names with no known prefix add no error and leave Tag untouched, so layout-only
			// controls are silently skipped.
			if (found)
			{
				// Registration in _scalarControls happens only when Parent is null and the
				// variable is defined. The key is control.Tag. A Guid key keeps only the last
				// control linked to that scalar. A List<Guid> key compares by reference, so each
				// indirect control gets its own entry.
				Scalar scalar = GetScalar(control);
				
				// confirm the scalar's variable is defined:
				if (!CheckVariableDefined(scalar))
				{
					errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlNoVariableDefinedMessage, control.Name), errorMessage);
				}
				else if (Parent == null)
				{
					// Non XAML forms need to have their controls dynamically updated.
					if (_scalarControls.ContainsKey(control.Tag))
						_scalarControls[control.Tag] = control;
					else
						_scalarControls.Add(control.Tag, control);
				}
			}
			return (errorMessage);
		}
		/// <summary>
		/// One string per control registered in _scalarControls whose scalar resolves. The list
		/// stays empty unless the helper was built with a null Parent.
		/// </summary>
		public List<string> ControlValues
		{
			get
			{
				List<string> result = new List<string>();
				foreach (object ctrlKey in _scalarControls.Keys)
                {
                    ScalarVariableWrapper scalarAndVariable = GetScalarAndVariable(_scalarControls[ctrlKey]);
                    if (scalarAndVariable != null)
                    {
                        result.Add(scalarAndVariable.Scalar.ToString());
                    }
                }

				return result;
			}
		}


		/// <summary>
		/// Attach a scalar to a control through a link in the control name.
		/// </summary>
		/// <param name="name">Name of control which encodes a reference to a scalar.</param>
		/// <param name="control">This is where to actually store the reference.</param>
		/// <param name="errorMessage">Accumulated error message in case there are problems resolving the reference to a scalar</param>
		/// <returns>Whether control had a link and the scalar was found</returns>
		private bool AttachScalarLinkControl(string name, FrameworkElement control, ref string errorMessage)
		{
			bool result = false;

			// Drops the prefix and the last character, which is the descriptor, then removes
			// underscores. For a name of LinkText + "ab_cd_e" the middle text is "ab_cd_" and the
			// lookup name is "abcd".
			string shortName = name.Substring(LinkText.Length, name.Length - LinkText.Length - 1);
			// A name with nothing or a single character between prefix and descriptor is not
			// linked and is reported as too short.
			if (shortName.Length > 1) // we are not linked if we don't have at least two characters
			{
				shortName = shortName.Replace("_", String.Empty);
				Guid id = ScalarManager2.Instance.Lookup(shortName);
				if (id != Guid.Empty)
				{
					control.Tag = id;
					if (control is IQuickPlot)
					{
						IQuickPlot quickPlot = control as IQuickPlot;
						if (!string.IsNullOrEmpty(quickPlot.ImageGuidText))
						{
							quickPlot.ImageGuid = ScalarManager2.Instance.Lookup(quickPlot.ImageGuidText);
						}
					}

					result = true;
				}
				else
				{
					errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlScalarNotFoundMessage, control.Name), errorMessage);
				}
			}
			else
			{
				errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlNameShortMessage, control.Name), errorMessage);
			}
			return (result);
		}
        
        
        /// <summary>
        /// Register the ids in the indirect link on the control to handle
        /// updating when the control should be changed.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="control"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool AttachScalarIndirectControl(string name, FrameworkElement control, ref string errorMessage)
        {
            bool result = false;

            // Same trimming as a link: prefix and trailing descriptor are removed. Underscores
            // then separate the lookup names.
            string shortName = name.Substring(IndirectLinkText.Length, name.Length - IndirectLinkText.Length - 1);
            string[] names = shortName.Split('_');
            if (names.Length > 0)
            {
                // Empty parts from doubled or trailing underscores are dropped, so "a__b_" yields
                // the names "a" and "b".
                List<String> trimmedNames = names.Where(part => part.Length > 0).ToList();
                if (trimmedNames.Count > 0)
                {
                    List<Guid> ids = new List<Guid>();
                    foreach (string part in trimmedNames)
                    {
                        Guid id = ScalarManager2.Instance.Lookup(part);
                        if (id != Guid.Empty)
                        {
                            ids.Add(id);
                        }
                        else
                        {
                            errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlScalarNotFoundMessage, control.Name), errorMessage);
                            // Lookup stops at the first unknown name. Ids found before it are
                            // still stored and result is true, but the appended message makes
                            // InitializeControl skip the control.
                            break;
                        }
                    }
                        
                    if (ids.Count > 0)
                    {
                        // Tag holds a List<Guid> here rather than a Guid. The first id is the
                        // displayed scalar. The second, when present, supplies the variable
                        // through GetIndirectVariable.
                        control.Tag = ids;
                        result = true;
                    }
                }
                else
                {
                    errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlNameShortMessage, control.Name), errorMessage);
                }
            }
            else
            {
                errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlNameShortMessage, control.Name), errorMessage);
            }
            return (result);
        }

		
		/// <summary>
		/// Attach a scalar to a control through a Guid in the control name.
		/// </summary>
		/// <param name="name">Name of control which encodes a reference to a scalar.</param>
		/// <param name="control">This is where to actually store the reference.</param>
		/// <param name="errorMessage">Accumulated error message in case there are problems resolving the reference to a scalar</param>
		/// <returns>Whether control had a link and the scalar was found</returns>
		private bool AttachScalarGuidControl(string name, FrameworkElement control, ref string errorMessage)
		{
			bool result = false;

			string shortName = name.Substring(GuidText.Length, name.Length - GuidText.Length - 1);
			// Control names carry underscores where the Guid text has hyphens; they are turned
			// back before parsing. The descriptor character has already been cut off.
			shortName = shortName.Replace('_', '-');
			Guid guid = Guid.Empty;
			// A malformed Guid leaves guid empty, so it is reported as GuidNotFound rather than
			// thrown.
			try
			{
				guid = new Guid(shortName);
			}
			catch (FormatException)
			{
			}
			if (guid != Guid.Empty)
			{
				if (ScalarManager2.Instance.Contains(guid))
				{
					control.Tag = guid;
					result = true;
				}
				else
				{
					errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlScalarNotFoundMessage, control.Name), errorMessage);
				}
			}
			else
			{
				errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlGuidNotFoundMessage, control.Name), errorMessage);
			}
			return (result);
		}

		#endregion

		#region Control related methods

		/// <summary>
		/// Check if a control should be hidden.  Sometimes this occurs because a scalar is invisible.
		/// </summary>
		/// <param name="control">Control which may need to be hidden</param>
		/// <param name="scalar">Scalar to check if visible</param>
		private void HideControl(FrameworkElement control, Scalar scalar)
		{
			if (scalar != null && !scalar.Visible)
			{
				if (control.Visibility == Visibility.Visible)
				{
					control.Visibility = Visibility.Collapsed;
				}
			}
		}

        /// <summary>
        /// A control is disabled when the helper is disabled or ScalarsEditable rejects the scalar
        /// for ViewType; with no ScalarsEditable, IsEnabled alone decides. The property is written
        /// only when the state changes, and ISpecialEnable controls take it through Enabled.
        /// </summary>
        private void UpdateControlEnable(FrameworkElement control, Guid guid)
        {
            bool isEnabled = IsEnabled;
            if (ScalarsEditable != null)
            {
                isEnabled = IsEnabled && ScalarsEditable.IsScalarEditable(guid, ViewType);
            }

            if (isEnabled != control.IsEnabled)
            {
                // Quick plot is special since what is displayed is the result of an operation
                // caused by a change in another scalar.  If that other scalar makes this
                // control disabled, then the result can be viewed but notthe scalar inside.
                if (!(control is QuickPlot))
                {
                    ISpecialEnable special = control as ISpecialEnable;
                    if (special != null)
                    {
                        special.Enabled = isEnabled;
                    }
                    else
                    {
                        control.IsEnabled = isEnabled;
                    }
                }
            }
        }


        /// <summary>
        /// Follows the sign of the scalar behind the control named by MatchSignWith. Once that
        /// scalar is found, ForceToNonNegative is always cleared, and ForceToNonPositive is added
        /// when its value is below zero. With box flags holding ForceToNonNegative and the other
        /// value at -2, the result holds ForceToNonPositive instead. At 0 or above, nothing is
        /// added here, but a ForceToNonPositive already in the box flags stays.
        /// </summary>
        public int GetOverriddenFlags(TextBoxWithModifiedRange modifiedRangeBox)
        {
            int overriddenFlags = modifiedRangeBox.OverriddenFlags;
            if (!String.IsNullOrEmpty(modifiedRangeBox.MatchSignWith))
            {
                FrameworkElement otherControl = FindControl(modifiedRangeBox.MatchSignWith, modifiedRangeBox);
                if (otherControl != null)
                {
                    // The matched control must be linked by a single Guid; a List<Guid> Tag fails
                    // this cast.
                    Scalar scalar = GetScalar((Guid)otherControl.Tag);
                    if (scalar != null)
                    {
                        overriddenFlags &= ~(int)RangeOverride.ForceToNonNegative;
                        double doubleValue = scalar.GetDouble();
                        if (doubleValue < 0)
                        {
                            overriddenFlags |= (int)RangeOverride.ForceToNonPositive;
                        }
                    }
                }
            }

            return (overriddenFlags);
        }
		#endregion

		#region Scalar events handling

		private void UpdateControlEnableIfLinked(FrameworkElement element)
		{
			if (ControlIsLinked(element))
			{
				Scalar scalar = GetScalar(element);
				if (scalar != null)
				{
					UpdateControlEnable(element, scalar.Id);
					// When the helper is disabled and the element is hidden or disabled, a
					// leftover error mark on a text box is cleared instead of revalidating.
					// Otherwise the control is validated with a discarded error list and no range
					// filter.
					if (!IsEnabled && (element.Visibility != Visibility.Visible || !element.IsEnabled))
					{
						TextBox textBox = element as TextBox;
						if (textBox != null && ErrorHandler.IsControlInError(element.Name))
						{
							ErrorHandler.ClearError(textBox);
						}
					}
					else
					{
						ValidateControl(element, new List<WPFScalarFormErrorData>(), null);
					}
				}
			}
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Walks the same container shapes as InitializeForm. Children are handled before the
		/// container's own callbacks are removed.
		/// </summary>
		private void RemoveCallBacksFromControls(Panel form)
		{
			if (form != null)
			{
				foreach (FrameworkElement control in form.Children)
				{
					if (control is Panel)
					{
						RemoveCallBacksFromControls(control as Panel);
					}
					else if (control is HeaderedContentControl) // an explorerbar.xaml control
					{
						HeaderedContentControl panel = control as HeaderedContentControl;
						object content = panel.Content;
						if (content is Panel)
						{
							RemoveCallBacksFromControls(content as Panel);
						}
						else if (content is FrameworkElement)
						{
							RemoveCallBacksFromControl(content as FrameworkElement);
						}
					}
					else if (control is ItemsControl) // super combo
					{
						if (control is CSuperCombo)
						{
							// Undoes the form.Tag = this set by InitializeForm for panels holding
							// a CSuperCombo.
							form.Tag = null;
						}
						ItemsControl view = control as ItemsControl;
						foreach (Object child in view.Items)
						{
							if (child is Panel)
							{
								RemoveCallBacksFromControls(child as Panel);
							}
							else if (child is FrameworkElement)
							{
								RemoveCallBacksFromControl(child as FrameworkElement);
							}
						}
					}
					else
					{
						Panel userControlMasterPanel = GetUserControlMasterPanel(control);
						if (userControlMasterPanel != null)
						{
							RemoveCallBacksFromControls(userControlMasterPanel);
						}
					}
					RemoveCallBacksFromControl(control);
				}
			}
		}
		#endregion

		#region Key/focus handling

		#endregion

		#region Variable events handling

		private void VariableChanged(VariableEventArgs e)
		{
			UpdateForm(Form, e.VariableId);
		}

		#endregion

		#region Text boxes

		private void InitializeTextBox(FrameworkElement control, Scalar scalar, bool changingUnits)
		{
			TextBoxBase textBoxBase = control as TextBoxBase;
			if (textBoxBase != null)
			{
				UpdateControlEnable(control, scalar.Id);
				TextBox textBox = control as TextBox;
				if (textBox != null)
				{
					DataToTextBox(textBox, changingUnits);
				}
				else
				{
					RichTextBox richTextBox = control as RichTextBox;
					if (richTextBox != null)
					{
						DataToRichTextBox(richTextBox);
					}
					else
					{
						DataToControl(control);
					}
				}
				// Each handler is removed before it is added, so re-initializing, for instance
				// when changing units, never leaves it attached twice. Removing a handler that is
				// not attached does nothing.
				control.LostFocus -= ControlLostFocus;
				control.LostFocus += ControlLostFocus;
				// A RichTextBox gets only LostFocus here. TextChanged and KeyUp, and with them the
				// idle-timeout commit, are wired only for other TextBoxBase types.
				if (!(control is System.Windows.Controls.RichTextBox))
				{
					textBoxBase.TextChanged -= ControlTextChanged;
					textBoxBase.TextChanged += ControlTextChanged;
					textBoxBase.KeyUp -= TextBoxKeyUp;
					textBoxBase.KeyUp += TextBoxKeyUp;
				}
				// The tooltip is set now and recomputed each time it opens, since the range it
				// shows can change after initialization.
				control.ToolTip = GetToolTip(control);
                control.ToolTipOpening -= ControlToolTipOpening;
                control.ToolTipOpening += ControlToolTipOpening;
			}
		}

		/// <summary>
		/// Each key press restarts the idle countdown and marks this box as the one to commit when
		/// typing stops.
		/// </summary>
		private void TextBoxKeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				TimeLastKeyPress = System.DateTime.Now;
				SetActiveControl(sender as FrameworkElement);
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.TextBoxKeyUpFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.TextBoxKeyUpFail, sender, exc);
			}
		}

		/// <summary>
		/// The idle client is added only when ActiveControl goes from null to a control, and
		/// removed only when it goes back to null. Moving between boxes therefore keeps a single
		/// registration. Ticks are requested every 500 ms.
		/// </summary>
		private void SetActiveControl(FrameworkElement control)
		{
			if (control == null)
			{
				if (ActiveControl != null)
				{
					ActiveControl = null;
					App.IdleScheduler.RemoveClientForIdleProcessing(new EventHandler(OnIdleTick));
				}
			}
			else
			{
				if (ActiveControl == null)
				{
					App.IdleScheduler.AddClientForIdleProcessing(5, new TimeSpan(0, 0, 0, 0, 500), new EventHandler(OnIdleTick));
				}
				ActiveControl = control;
			}
		}

		/// <summary>
		/// Commits the active text box once no key has been pressed for more than
		/// TextEntryTimeoutTime seconds. The active control is cleared before the commit, so the
		/// idle client is removed and the next tick does nothing.
		/// </summary>
		private void OnIdleTick(object sender, EventArgs e)
		{
			try
			{
				FrameworkElement controlToScalar = null;
				if (ActiveControl != null)
				{
					if ((System.DateTime.Now - TimeLastKeyPress).TotalSeconds > TextEntryTimeoutTime)
					{
						controlToScalar = ActiveControl;
						SetActiveControl(null);
					}
				}
				if (controlToScalar != null)
				{
					// Only TextBox values are committed here; any other active control is just
					// released.
					TextBox textBox = controlToScalar as TextBox;
					if (textBox != null)
					{
						TextBoxToScalar(textBox);
					}
				}
			}
			catch (Exception exc)
			{
				MainAppNotify.NotifyNoDialog(NotificationLevel.Debug, NotificationNumber.OnIdleTickFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.OnIdleTickFail, exc);
			}
		}

		#endregion

		#region Push button

		/// <summary>
		/// Each known button id gets its click handler. The two sample path buttons also update
		/// their enabled state; the others keep their IsEnabled. Handlers from the public fields
		/// are wired only when a field was set before initialization.
		/// </summary>
		private string InitializePushButton(Button button, IVariableDisplay variable, string errorMessage)
		{
			if (variable.Id == ScalarIds.SamplePath && FilePathButtonClick != null)
			{
				button.Click -= FilePathButtonClick;
				button.Click += FilePathButtonClick;
				UpdateControlEnable(button, variable.Id);
			}
			else if (variable.Id == ScalarIds.SamplePathClear && FilePathClearButtonClick != null)
			{
				button.Click -= FilePathClearButtonClick;
				button.Click += FilePathClearButtonClick;
				UpdateControlEnable(button, variable.Id);
			}
			else if (variable.Id == ScalarIds.SampleTemplate && TemplateButtonClick != null)
			{
				button.Click -= TemplateButtonClick;
				button.Click += TemplateButtonClick;
			}
			else if (variable.Id == ScalarIds.PathLookupButton)
			{
				button.Click -= PathLookupButtonClick;
				button.Click += PathLookupButtonClick;
			}
			else if (variable.Id == ScalarIds.TextFileLoadButton)
			{
				button.Click -= TextFileLoadButtonClick;
				button.Click += TextFileLoadButtonClick;
			}


			return (errorMessage);
		}

		private void TextFileLoadButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				Button button = sender as Button;
				if (button != null && button.Parent != null && button.Parent is StackPanel)
				{
					StackPanel parent = button.Parent as StackPanel;
					foreach (var child in parent.Children)  // have to go searching since how it works is find the first
					{
						if (child is TextBox)
						{
							TextBox textBox = child as TextBox;

                            System.Windows.Forms.FileDialog dialog;

                            // The box named LoadBoxName picks an existing file to open. Any other
                            // box picks a file name to save, which need not exist yet.
                            bool loadingFile = (textBox.Name == LoadBoxName);
                            if (loadingFile)
                            {
                                dialog = new System.Windows.Forms.OpenFileDialog();
                            }
                            else
                            {
                                dialog = new System.Windows.Forms.SaveFileDialog();
                            }
                            
                            dialog.Filter = CalroVex.CommonComponents.FormHelper.Properties.Resources.FileCreepLoadDialogFilter;
							dialog.CheckFileExists = loadingFile;
							if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
							{
								textBox.Text = dialog.FileName;
							}
                            
                            // Only the first TextBox in the button's StackPanel is filled.
                            break;
						}
					}
				}
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.TextFileLoadButtonClickFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.TextFileLoadButtonClickFail, sender, exc);
			}

		}

		private void PathLookupButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				Button button = sender as Button;
				if (button != null && button.Parent is StackPanel)
				{
					StackPanel parent = button.Parent as StackPanel;
					foreach (var child in parent.Children)  // have to go searching since how it works is find the first
					{
						if (child is TextBox)
						{
							TextBox textBox = child as TextBox;

                            // The dialog starts from the path already in the box and requires the
                            // chosen file to exist.
                            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog { CheckFileExists = true, FileName = textBox.Text };
							if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
							{
								textBox.Text = dialog.FileName;
							}
							break;
						}
					}
				}
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.PathLookupButtonClickFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.PathLookupButtonClickFail, sender, exc);
			}
		}

		#endregion

		#region Radio button

		private string InitializeRadioButton(RadioButton control, Scalar scalar, IVariableDisplay variable, string errorMessage)
		{
			if (scalar != null)
			{
				int index = GetRadioButtonIndex(control);
				if (index >= 0)
				{
					if (scalar.IsNumeric && variable != null)
					{
						if (variable.IsSwitchText || variable.IsVariableList)
						{
							// The index must not exceed the variable's MaxRange; with MaxRange 3,
							// suffixes 0 to 3 are accepted.
							if (index <= (int)variable.MaxRange)
							{
								ScalarToRadioButton(control, scalar, variable, index);
								// Only Checked is handled: the scalar is written by the button
								// that becomes checked, never by one becoming unchecked.
								control.Checked -= RadioButtonChecked;
								control.Checked += RadioButtonChecked;
								UpdateControlEnable(control, scalar.Id);
							}
							else
							{
								errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlIndexOutOfRangeMessage, control.Name), errorMessage);
								// Clearing Tag unlinks the button, so later updates, validation
								// and callback removal skip it.
								control.Tag = null;
							}
						}
						else
						{
							errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlWrongVariableTypeMessage, control.Name), errorMessage);
							control.Tag = null;
						}
					}
					else
					{
						errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlMustBeNumericMessage, control.Name), errorMessage);
						control.Tag = null;
					}
				}
				else
				{
					errorMessage = AppendErrorMessage(String.Format(CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlInvalidIndexForRadioButtonMessage, control.Name), errorMessage);
					control.Tag = null;
				}
			}
			return (errorMessage);
		}

		/// <summary>
		/// The index is the last character of the name read as a digit, so buttons for one scalar
		/// use suffixes 0 to 9. A non-digit gives -1.
		/// </summary>
		private int GetRadioButtonIndex(RadioButton control)
		{
			string indexText = control.Name.Substring(control.Name.Length - 1);
			int index;
			if (int.TryParse(indexText, out index))
			{
				return (index);
			}
			else
			{
				return (-1);
			}
		}

		private void ScalarToRadioButton(RadioButton control)
		{
			if (ControlIsLinked(control))
			{
				IVariableDisplay variable;
				Scalar scalar = GetScalar(control, out variable);
				if (scalar != null)
				{
					int index = GetRadioButtonIndex(control);
					if (index >= 0)
					{
						ScalarToRadioButton(control, scalar, variable, index);
					}
				}
			}
		}

		private void ScalarToRadioButton(RadioButton control, Scalar scalar, IVariableDisplay variable, int index)
		{
			if (scalar != null)
			{
				int scalarIndex = scalar.GetInt();
				// A scalar value of 2 checks only the button whose name ends in 2 and unchecks the
				// others.
				control.IsChecked = (scalarIndex == index);
			}
		}

		/// <summary>
		/// Writes the index only when this button is checked, and always reports success.
		/// </summary>
		private bool RadioButtonToScalar(RadioButton control)
		{
			IVariableDisplay variable;
			Scalar scalar = GetScalar(control, out variable);
			int index = GetRadioButtonIndex(control);
			if (scalar != null)
			{
				if (scalar.IsNumeric && index >= 0)
				{
					if (control.IsChecked == true)
					{
						scalar.SetValue(index);
					}
				}
			}
			return (true);
		}

		private void RadioButtonChecked(object sender, RoutedEventArgs e)
		{
			try
			{
				RadioButtonToScalar(sender as RadioButton);
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.RadioButtonCheckedFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.RadioButtonCheckedFail, sender, exc);
			}
		}

		#endregion

		#region Quick Plot

		private string InitializeQuickPlot(IQuickPlot quickPlot, Scalar scalar, IVariableDisplay variable, string errorMessage)
		{
			ScalarToQuickPlot(quickPlot);
			return errorMessage;
		}

		private string InitializeEquationEdit(IEquationEdit equationEdit, Scalar scalar, IVariableDisplay variable, string errorMessage)
		{
			ScalarToEquationEdit(equationEdit);
			// The edit control's Tag points to the equation edit element, not to a scalar id. The
			// lost-focus handler resolves the scalar through that element rather than linking the
			// inner text box itself.
			FrameworkElement editControl = equationEdit.EditControl as FrameworkElement;
			if (editControl != null)
			{
				editControl.LostFocus -= EquationEditFocusLost;
				editControl.LostFocus += EquationEditFocusLost;
			}

			FrameworkElement textBox = equationEdit.EditControl as FrameworkElement;
			if (textBox != null)
				textBox.Tag = equationEdit as FrameworkElement; // to avoid interference with control to text box mapping

			return errorMessage;
		}

		private string InitializeErrorDisplay(IErrorDisplay errorDisplay, Scalar scalar, IVariableDisplay variable, string errorMessage)
		{
			ScalarToErrorDisplay(errorDisplay);
			return errorMessage;
		}

		/// <summary>
		/// Commits the inner text box's whole text to the scalar of the equation edit held in its
		/// Tag.
		/// </summary>
		private void EquationEditFocusLost(object sender, RoutedEventArgs e)
		{
			try
			{
				TextBox textBox = sender as TextBox;
				if (textBox != null)
				{
					// the tag holds the equation edit control that is linked to the scalar
					Scalar scalar = GetScalar(textBox.Tag as FrameworkElement);
					if (scalar != null)
					{
						scalar.SetValue(textBox.Text);
					}
				}
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.EquationEditFocusLostFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.EquationEditFocusLostFail, sender, exc);
			}
		}

		private void ScalarToQuickPlot(IQuickPlot control)
		{
			if (ControlIsLinked((FrameworkElement)control))
			{
				IVariableDisplay variable;
				Scalar scalar = GetScalar((FrameworkElement)control, out variable);
				if (scalar != null)
				{
					if (variable != null)
					{
						control.Text = variable.Format(scalar.GetNumericValue(), Preferences, VariableOverridesToUse, true);
					}
					// PlotData comes from the scalar named by ImageGuid, set from ImageGuidText
					// when the plot was linked, not from the displayed scalar.
					scalar = GetScalar(control.ImageGuid);
					control.PlotData = scalar.GetString();
				}
			}
		}

		private void ScalarToEquationEdit(IEquationEdit control)
		{
			if (ControlIsLinked((FrameworkElement)control))
			{
				IVariableDisplay variable;
				Scalar scalar = GetScalar((FrameworkElement)control, out variable);
				if (scalar != null)
				{
					control.Text = scalar.GetString();
				}
			}
		}

		private void ScalarToErrorDisplay(IErrorDisplay control)
		{
			if (ControlIsLinked((FrameworkElement)control))
			{
				IVariableDisplay variable;
				Scalar scalar = GetScalar((FrameworkElement)control, out variable);
				if (scalar != null)
				{
					control.Text = scalar.GetString();
				}
			}
		}

		private void ScalarToGridEdit(IGridEdit control)
		{
			if (ControlIsLinked((FrameworkElement)control))
			{
				IVariableDisplay variable;
				Scalar scalar = GetScalar((FrameworkElement)control, out variable);
				if (scalar != null)
				{
					GridEditHelper.ScalarToGridEdit(control, scalar, variable);
				}
			}
		}

		#endregion

		#region Items controls

		private void InitializeItemsControl(ItemsControl control, Scalar scalar, IVariableDisplay variable, char descriptor)
		{
			// The link type is the last character of the lowercased name. 'l' fills the control
			// from the variable's list; any other type only moves the current item to the scalar's
			// integer value.
			char linkType = control.Name.ToLower()[control.Name.Length - 1];
			if (linkType == 'l')
			{
				if (control.ItemsSource == null)
				{
					// WPF throws when ItemsSource is set while Items holds direct entries, so
					// those are cleared first. An existing ItemsSource is simply replaced.
					control.Items.Clear();
				}
				// Descriptor 'n' passes false as the last ScalarFormList argument; every other
				// descriptor passes true.
				ScalarFormList scalarList = new ScalarFormList(variable, VariablesHandler, Preferences, null, descriptor != 'n');
				// The view ignores current-item changes while it is being attached and handles
				// them again once ItemsSource is set.
				ScalarFormListView view = new ScalarFormListView(scalar, scalarList) { IgnoreCurrentChanged = true };
				control.ItemsSource = view;
				view.IgnoreCurrentChanged = false;
			}
			else
			{
				int position = scalar.GetInt();
				if (position >= 0 && position < control.Items.Count) // since -1 is valid for unset values
				{
					control.Items.MoveCurrentToPosition(scalar.GetInt());
				}
			}
			Selector selector = control as Selector;
			if (selector != null)
			{
				selector.SelectionChanged -= SelectorSelectionChanged;
				selector.SelectionChanged += SelectorSelectionChanged;
			}
		}

		private void SelectorSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				Selector control = sender as Selector;
				char linkType = control.Name.ToLower()[control.Name.Length - 1];
				// 'l' lists are left to their ScalarFormListView. Other selectors write their
				// current position, and a position of -1 is never written back.
				if (linkType != 'l')
				{
					if (control.Items.CurrentPosition >= 0)
					{
						Scalar scalar = GetScalar(control);
						if (scalar != null)
						{
							scalar.SetValue(control.Items.CurrentPosition);
						}

						CSuperCombo superCombo = control as CSuperCombo;
						if (superCombo != null)
						{
							// ValidateForm checks only the selected item of a super combo, so the
							// new selection is validated right away with a discarded error list.
							ValidateSuperCombo(superCombo, new List<WPFScalarFormErrorData>(), null);
						}
					}
				}
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.SelectorSelectionChangedFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.SelectorSelectionChangedFail, sender, exc);
			}
		}

		#endregion

		#region Grid

		/// <summary>
		/// Interacts with the grid and assigns data to it.
		/// </summary>
		/// <param name="control">Grid control.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <param name="name">The name.</param>
		/// <returns>Any error messages that arise</returns>
		protected virtual string InitializeGrid(FrameworkElement control, string errorMessage, string name)
		{
			// name is already lowercased by InitializeControl. Only an 's' suffix builds the
			// scalars list; other grids are left alone.
			char linkType = name[name.Length - 1];
			if (linkType == 's')
			{
				errorMessage = InitializeScalarsList(control as Grid, errorMessage);
			}

			return (errorMessage);
		}

		/// <summary>
		/// Basically re initializes the grid with fresh information when changed data is passed from the
		/// Scalarpool.
		/// </summary>
		/// <param name="control">Grid control.</param>
		protected virtual void DataToGrid(Grid control)
		{
			char linkType = control.Name.ToLower()[control.Name.Length - 1];
			if (linkType == 's')
			{
				InitializeScalarsList(control, String.Empty);
			}
		}

		/// <summary>
		/// Writes Values into the grid control. Create the rows the first time,
		/// updates the cells from then on.
		/// </summary>
		/// <param name="grid">The grid.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <returns>Any error messages that arise</returns>
		private string InitializeScalarsList(Grid grid, string errorMessage)
		{
			char linkType = grid.Name.ToLower()[grid.Name.Length - 1];
			if (linkType == 's')
			{
				// The grid is rebuilt from nothing on every call. Rows and children are cleared,
				// dropping controls created earlier; TextBlocks carry no callbacks to remove.
				grid.RowDefinitions.Clear();
				grid.Children.Clear();
				List<ScalarLocation> locations = Scalars.VisibleScalars;
                // Scalars without a variable id are left out. The rest are sorted by name, so rows
                // keep the same order across rebuilds.
                List<ScalarWrapper> wrappers = locations.Select(location => Scalars.GetScalar(location)).Where(scalar => scalar.VariableId != Guid.Empty).Select(scalar => new ScalarWrapper(scalar, Preferences, Limits, false)).ToList();
				wrappers.Sort(new ScalarWrapper.ScalarWrapperComparer()); // sort by name
				int nextRow = 0;
				foreach (ScalarWrapper wrapper in wrappers)
				{
					IVariableDisplay variable = GetVariable(wrapper.Scalar);
					if (variable != null)
					{
						// add a row
						if (nextRow <= grid.RowDefinitions.Count)
							grid.RowDefinitions.Add(new RowDefinition());

						AddTextToScalarsGrid(grid, nextRow, 0, variable.GetCurrentName(Preferences, null, null));
						// The generated name goes through the same link parsing as a form control.
						// Underscores in the definition name are removed before lookup. Column 1
						// gets 'e' for the value and column 2 gets 'u'.
						string shortName = "link_" + ScalarManager2.Instance.GetScalarDefinition(wrapper.Scalar.Id).Name + "_";
						errorMessage = AddLinkedControlToScalarsGrid(grid, new TextBlock(), shortName, 'e', nextRow, 1, errorMessage); // edit represents the resulting scalar
						errorMessage = AddLinkedControlToScalarsGrid(grid, new TextBlock(), shortName, 'u', nextRow, 2, errorMessage);
						nextRow++;
					}
				}
			}
			return (errorMessage);
		}

		/// <summary>
		/// Writes a Label to the grid.
		/// </summary>
		/// <param name="grid">The grid.</param>
		/// <param name="rowIndex">Index of the row.</param>
		/// <param name="columnIndex">Index of the column.</param>
		/// <param name="text">The text.</param>
		private void AddTextToScalarsGrid(Grid grid, int rowIndex, int columnIndex, string text)
		{
			Label label = new Label { Content = text };
			grid.Children.Add(label);
			Grid.SetRow(label, rowIndex);
			Grid.SetColumn(label, columnIndex);
		}

		/// <summary>
		/// Writes a linked TextBlock into the grid.
		/// </summary>
		/// <param name="grid">The grid.</param>
		/// <param name="control">The control.</param>
		/// <param name="localLinkText">The local link text.</param>
		/// <param name="linkMarker">The link marker.</param>
		/// <param name="rowIndex">Index of the row.</param>
		/// <param name="columnIndex">Index of the column.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <returns>Any error messages that arise</returns>
		private string AddLinkedControlToScalarsGrid(Grid grid, FrameworkElement control, string localLinkText, char linkMarker, int rowIndex, int columnIndex, string errorMessage)
		{
			control.Name = localLinkText + linkMarker;
			grid.Children.Add(control);
			Grid.SetRow(control, rowIndex);
			Grid.SetColumn(control, columnIndex);
			// Errors from each generated control are appended to the running message.
			return (InitializeControl(control, errorMessage, false));
		}

		#endregion

		#region Sliders

		private string InitializeSlider(FrameworkElement control, Scalar scalar, IVariableDisplay variable, string errorMessage)
		{
			Slider slider = control as Slider;
			if (slider != null)
			{
				UpdateControlEnable(control, scalar.Id);
				// The slider spans the scalar's allowed range in display units. LargeChange and
				// tick spacing are a tenth of the span, and SmallChange a hundredth; a display
				// range of 0 to 50 gives 5 and 0.5. A zero span gives zero steps.
				DoubleRange range = LimitsPool.GetRange(scalar, variable, Preferences, Limits);
				double start = variable.ConvertToDisplay(range.Min, Preferences, VariableOverridesToUse);
				double ending = variable.ConvertToDisplay(range.Max, Preferences, VariableOverridesToUse);
				slider.Minimum = start;
				slider.Maximum = ending;
				slider.LargeChange = (ending - start) / 10;
				slider.SmallChange = (ending - start) / 100;
				slider.TickFrequency = slider.LargeChange; // slightly arbitrary - could have an option for this to be different
				// The value is loaded before ValueChanged is subscribed, so initialization does
				// not write back to the scalar. Later loads through DataToControl raise
				// ValueChanged when the value differs, and SliderToScalar writes it back.
				ScalarToSlider(slider, scalar, variable);
				slider.ValueChanged -= SliderValueChanged;
				slider.ValueChanged += SliderValueChanged;
				control.ToolTip = GetToolTip(control);
				control.ToolTipOpening -= ControlToolTipOpening;
				control.ToolTipOpening += ControlToolTipOpening;
			}
			return errorMessage;
		}

		private void ScalarToSlider(Slider control, Scalar scalar, IVariableDisplay variable)
		{
			if (scalar != null)
			{
				double value = variable.ConvertToDisplay(scalar.GetNumericValue(), Preferences, VariableOverridesToUse);
				DoubleRange range = new DoubleRange(control.Minimum, control.Maximum);
				if (!range.InRange(value))
				{
					System.Diagnostics.Trace.WriteLine("Value out of range for slider " + value.ToString() + " range " + range.ToString());
					// Out-of-range values are clamped to the slider's limits and logged with
					// Trace. After initialization, the clamped value can reach the scalar through
					// ValueChanged.
					value = range.LimitValue(value);
				}
				control.Value = value;
			}
		}

		private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				ControlToData(sender as FrameworkElement);
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.SliderValueChangedFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.SliderValueChangedFail, sender, exc);
			}
		}

		private bool SliderToScalar(Slider control)
		{
			IVariableDisplay variable;
			Scalar scalar = GetScalar(control, out variable);
			if (scalar != null)
			{
				if (scalar.IsNumeric)
				{
					// Converts back from display units, mirroring ConvertToDisplay in
					// ScalarToSlider. Non-numeric scalars are not written.
					double internalValue = variable.ConvertFromDisplay(control.Value, Preferences, VariableOverridesToUse);
					scalar.SetNumericValue(internalValue);
				}
			}
			return true;
		}

		#endregion

		#region Other controls

		private void DataToTextBox(TextBoxBase control, bool changingUnits)
		{
			var scalarHelper = new WpfTextBoxScalarHelper(control as TextBox, this);
			scalarHelper.ScalarToTextBox(changingUnits);
		}

		private bool TextBoxToScalar(TextBox control)
		{
			WpfTextBoxScalarHelper scalarHelper = new WpfTextBoxScalarHelper(control, this);
			return (scalarHelper.TextBoxToScalar());
		}

		private void ScalarToRichTextBox(RichTextBox control, Scalar scalar)
		{
			// Skipped while RichTextBoxToScalar is writing the scalar, so the change it causes
			// does not rebuild the document being typed in. Numeric scalars show empty text.
			if (!IsValidating && scalar != null)
			{
				string newText = String.Empty;
				if (!scalar.IsNumeric)
				{
					newText = scalar.GetString();
				}

				TextRange range = new TextRange(control.Document.ContentStart, control.Document.ContentEnd);
				if (range.Text != newText)
				{
					FlowDocument document = new FlowDocument();
					string[] separators = { "\r\n" };
					// Each "\r\n"-separated line becomes its own Paragraph, so "a\r\nb" gives two
					// paragraphs.
					string[] paragraphs = newText.Split(separators, StringSplitOptions.None);
					foreach (string text in paragraphs)
					{
						document.Blocks.Add(new Paragraph(new Run(text)));
					}
					control.Document = document;
				}
			}
		}

		private bool RichTextBoxToScalar(RichTextBox control)
		{
			// IsValidating brackets the write so ScalarToRichTextBox ignores the resulting update.
			IsValidating = true;
			Scalar scalar = GetScalar(control);
			if (scalar != null)
			{
				if (!scalar.IsNumeric)
				{
					TextRange range = new TextRange(control.Document.ContentStart, control.Document.ContentEnd);
					scalar.SetValue(range.Text);
				}
			}
			IsValidating = false;
			return true;
		}

		private void ScalarToCheckBox(CheckBox control, Scalar scalar)
		{
			if (scalar != null)
			{
				control.IsChecked = scalar.GetBool();
			}
		}

		private bool CheckBoxToScalar(CheckBox control)
		{
			Scalar scalar = GetScalar(control);
			if (scalar != null)
			{
				// An indeterminate IsChecked, which is null, is stored as false.
				scalar.SetValue(control.IsChecked == true);
			}
			return true;
		}
		
		/// <summary>
		/// Extension points for derived helpers; the base versions leave errorMessage and the
		/// control unchanged.
		/// </summary>
		protected virtual string InitializeOtherControl(FrameworkElement control, string errorMessage, string name)
		{
			return errorMessage;
		}

		protected virtual void DataToOtherControl(FrameworkElement control)
		{
		}

		#endregion

		#region Control, scalar, variable access

		/// <summary>
		/// Tag is either a single Guid or the List&lt;Guid&gt; of an indirect link, whose first id
		/// is the scalar. A null Tag or an empty list gives null.
		/// </summary>
		protected Scalar GetScalar(FrameworkElement control)
		{
			if (control.Tag != null)
			{
				List<Guid> guids = control.Tag as List<Guid>;
				if (guids == null)
					return GetScalar((Guid)control.Tag);
				else if (guids.Count == 0)
					return null;
				else
					return GetScalar(guids[0]);
			}
			else return null;
		}

		/// <summary>
		/// Returns every scalar of an indirect link, so UpdateControl can refresh when any of them
		/// changes, not only the first.
		/// </summary>
		private List<Scalar> GetScalars(FrameworkElement control)
		{
			if (control.Tag != null)
			{
				List<Guid> guids = control.Tag as List<Guid>;
				if (guids == null)
					return new List<Scalar> { GetScalar((Guid)control.Tag) };
				else
					return guids.Select(GetScalar).ToList();
			}
			else return null;
		}

		/// <summary>
		/// Unlike GetScalar(FrameworkElement), this overload unboxes a Guid Tag directly, so Tag
		/// must be non-null. For an indirect link, the second id's scalar adjusts the variable
		/// through GetIndirectVariable; with a single id, the scalar itself does.
		/// </summary>
		public Scalar GetScalar(FrameworkElement control, out IVariableDisplay scalarVariable)
		{
			List<Guid> guids = control.Tag as List<Guid>;
			if (guids == null)
				return GetScalar((Guid)control.Tag, out scalarVariable);
			else if (guids.Count > 0)
			{
				Scalar scalar = GetScalar(guids[0], out scalarVariable);
				if (guids.Count > 1)
				{
					Scalar modifyingScalar = GetScalar(guids[1]);
					if (modifyingScalar != null)
					{
						scalarVariable = GetIndirectVariable(modifyingScalar, scalarVariable);
					}
				}
				else
				{
					if (scalar != null)
					{
						scalarVariable = GetIndirectVariable(scalar, scalarVariable);
					}
				}
				return scalar;
			}
			else
			{
				scalarVariable = null;
				return null;
			}
		}

		/// <summary>
		/// Resolves like GetScalar with a variable. A bare Guid uses the base lookup. For a list,
		/// the second id's scalar, or else the first scalar, adjusts the variable.
		/// </summary>
		public ScalarVariableWrapper GetScalarAndVariable(FrameworkElement control)
		{
			ScalarVariableWrapper result = null;
			List<Guid> guids = control.Tag as List<Guid>;
			if (guids == null)
				return GetScalarAndVariable((Guid)control.Tag);
			else if (guids.Count > 0)
			{
				result = GetScalarAndVariable(guids[0]);
				if (result != null)
				{
					if (guids.Count > 1)
					{
						Scalar modifyingScalar = GetScalar(guids[1]);
						if (modifyingScalar != null)
						{
							result.Variable = GetIndirectVariable(modifyingScalar, result.Variable);
						}
					}
					else
					{
						if (result.Scalar != null)
						{
							result.Variable = GetIndirectVariable(result.Scalar, result.Variable);
						}
					}
				}
			}
			return result;
		}

		public bool ControlIsLinked(FrameworkElement control)
		{
			return ControlIsLinked(control.Name);
		}

		#endregion

		#region Form accessing
		protected override void scalar_Changed(object sender, MultipleEventArgs e)
		{
			try
			{
				// Scalar events can arrive off the UI thread. When the WinForms parent needs
				// invoking, the update is queued with BeginInvoke and runs later, so its
				// exceptions are not caught here. Without a Parent it runs on the caller's thread.
				if (Parent != null && Parent.InvokeRequired)
				{
					Parent.BeginInvoke(new MultipleEventsDelegate(ScalarsChanged), new object[] { sender, e });
				}
				else
				{
					ScalarsChanged(sender, e);
				}
			}
			catch (Exception exc)
			{
				MainAppNotify.NotifyNoDialog(NotificationLevel.Debug, NotificationNumber.ScalarChangedFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.ScalarChangedFail, exc);
			}
		}

		private void ScalarsChanged(object sender, MultipleEventArgs e)
		{
			List<Guid> scalarIds = GetScalarIdsFromScalarsChangedEvents(sender, e);
			UpdateForm(Form, scalarIds);
		}

		/// <summary>
		/// The search always starts at Form and returns null when Form has not been set.
		/// </summary>
		public FrameworkElement FindControl(string controlName, FrameworkElement startControl)
		{
			FrameworkElement result = null;
			if (Form != null)
			{
				result = FindControl(controlName, Form);
			}
			return result;
		}
		#endregion

		#region Control events handling

		/// <summary>
		/// If this is the control's text box that's leaving focus, and it's been changed, then
		/// put its value in the pool will update all other controls. Otherwise, just
		/// ignore the change and it will get the current value from the pool later.
		/// </summary>
		/// <param name="sender">Control that is leaving focus</param>
		/// <param name="e">Ignored</param>
		private void ControlLostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				// Clearing the active control first keeps the idle tick from committing this box a
				// second time after the commit below.
				SetActiveControl(null);
				ControlToData(sender as FrameworkElement);
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.ControlLostFocusFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlLostFocusFail, sender, exc);
			}
		}

		/// <summary>
		/// Sends a non-dialog error message to the user programmatically.
		/// </summary>
		/// <param name="notificationNumber">The notification number.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <param name="sender">The sender.</param>
		/// <param name="exception">The exception.</param>
		public static void NotifyNoDialog(ushort notificationNumber, string errorMessage, object sender, Exception exception)
		{
			FrameworkElement control = sender as FrameworkElement;
			string senderName = control != null ? control.Name : CalroVex.CommonComponents.FormHelper.Properties.Resources.WinFormScalarFormControlHelper_InitializeControl_Unknown;
			// errorMessage is a format string; its {0} receives the sender's Name, or a resource
			// text when the sender is not a FrameworkElement.
			var fullErrorMessage = string.Format(errorMessage, senderName);
			MainAppNotify.NotifyNoDialog(NotificationLevel.Debug, notificationNumber, fullErrorMessage, exception);
		}

		/// <summary>
		/// Update the scalar anytime the text box is modified.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Not used</param>
		private void ControlTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				TextBox textBox = sender as TextBox;
				if (textBox != null)
				{
					// Only string scalars follow each keystroke. Numeric text reaches the scalar
					// on lost focus or after the idle timeout.
					if (!DisableDirectStringScalarUpdate)
					{
						Scalar scalar = GetScalar(textBox);
						if (scalar != null && !scalar.IsNumeric)
						{
							scalar.SetValue(textBox.Text);
						}
					}
				}
				else
				{
					if (sender is RichTextBox)
					{
						RichTextBoxToScalar(sender as RichTextBox);
					}
				}
			}
			catch (Exception exc)
			{
				NotifyNoDialog(NotificationNumber.ControlTextChangedFail, CalroVex.CommonComponents.FormHelper.Properties.Resources.ControlTextChangedFail, sender, exc);
			}
		}

		private void CheckBoxChecked(object sender, RoutedEventArgs e)
		{
			ControlToData(sender as FrameworkElement);
		}

        public void ControlToolTipOpening(object sender, ToolTipEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // Recomputed on each opening so the shown range follows limits changed after
            // initialization.
            element.ToolTip = GetToolTip(element);
        }
        
        
        #region Validation
        
		private void ValidateForm(Panel form, List<WPFScalarFormErrorData> errorList, List<Guid> rangeIdsChanged)
		{
			foreach (FrameworkElement element in form.Children)
			{
				// Hidden or disabled elements are not descended into. Every element still goes to
				// ValidateControl, which repeats the visibility check for itself.
				if (element.Visibility == Visibility.Visible && element.IsEnabled)
				{
					if (element is Panel)
					{
						ValidateForm((Panel)element, errorList, rangeIdsChanged);
					}
					else if (element is HeaderedContentControl) // an explorerbar.xaml control
					{
						HeaderedContentControl panel = element as HeaderedContentControl;
						object content = panel.Content;
						if (content is Panel)
						{
							ValidateForm(content as Panel, errorList, rangeIdsChanged);
						}
						else if (content is FrameworkElement)
						{
							ValidateControl(content as FrameworkElement, errorList, rangeIdsChanged);
						}
					}
					else if (element is ItemsControl) // super combo
					{
						CSuperCombo superCombo = element as CSuperCombo;
						if (superCombo != null)
						{
							// Only the selected item of a super combo is validated; its other
							// items are skipped.
							ValidateSuperCombo(superCombo, errorList, rangeIdsChanged);
						}
						else
						{
							ItemsControl view = element as ItemsControl;
							foreach (Object child in view.Items)
							{
								if (child is Panel)
								{
									ValidateForm(child as Panel, errorList, rangeIdsChanged);
								}
								else if (child is FrameworkElement)
								{
									ValidateControl(child as FrameworkElement, errorList, rangeIdsChanged);
								}
							}
						}
					}
					else
					{
						Panel userControlMasterPanel = GetUserControlMasterPanel(element);
						if (userControlMasterPanel != null)
						{
							ValidateForm(userControlMasterPanel, errorList, rangeIdsChanged);
						}
					}
				}
                ValidateControl(element, errorList, rangeIdsChanged);
			}
		}


		private void ValidateSuperCombo(CSuperCombo superCombo, List<WPFScalarFormErrorData> errorList, List<Guid> rangeIdsChanged)
		{
			int index = superCombo.SelectedIndex;
			if (index >= 0 && index < superCombo.Items.Count)
			{
				object child = superCombo.Items[index];
				if (child is Panel)
				{
					ValidateForm(child as Panel, errorList, rangeIdsChanged);
				}
				else if (child is FrameworkElement)
				{
					ValidateControl(child as FrameworkElement, errorList, rangeIdsChanged);
				}
			}
		}

		private List<int> ValidateGridEdit(IGridEdit gridEdit, Scalar scalar, IVariableDisplay variable, List<Guid> rangeIdsChanged)
		{
			List<int> errorIndexes = new List<int>();
			// Only numeric list scalars are checked, and the index of each out-of-range item is
			// collected.
			if (scalar.IsList)
			{
				if (scalar.IsNumeric)
				{
					for (int index = 0; index < scalar.Count; index++)
					{
						double value = scalar.GetDouble(index);
						double rangeValue;
						string rangeText = CheckValueInRange(value, scalar, variable, out rangeValue);
						if (rangeText != null)
						{
							errorIndexes.Add(index);
						}
					}
				}
			}
			return errorIndexes;
		}

		private void ValidateControl(FrameworkElement control, List<WPFScalarFormErrorData> errorList, List<Guid> rangeIdsChanged)
		{
			if (ControlIsLinked(control))
				if (control.Tag != null)
				{
					if (control.Visibility == Visibility.Visible && control.IsEnabled)
					{
						IVariableDisplay variable;
						Scalar scalar = GetScalar(control, out variable);
						if (scalar != null)
						{
							// With no range filter, every control is validated. With a filter, a
							// scalar with no range id is always validated, and any other only when
							// its range id changed.
							if (rangeIdsChanged == null || scalar.RangeId == Guid.Empty || rangeIdsChanged.Contains(scalar.RangeId))
							{
								// A focused text box or equation edit is committed first, so
								// validation sees what the user has typed rather than the last
								// stored value.
								if (control.IsFocused)
								{
									if (control is EquationEdit)
									{
										EquationEditFocusLost(control, null);
									}
									else if (control is TextBox || control is RichTextBox)
									{
										ControlToData(control);
									}
								}
								IGridEdit gridEdit = control as IGridEdit;
								if (gridEdit != null)
								{
									List<int> errorIndexes = ValidateGridEdit(gridEdit, scalar, variable, rangeIdsChanged);
									if (errorIndexes.Count > 0)
									{
										string displayName = variable.GetCurrentName(Preferences, "{0}", null);
										// Item names are 1-based: the item at index 0 of "Flow" is
										// reported as "Flow[1]".
										errorList.AddRange(errorIndexes.Select(index => new WPFScalarFormErrorData(gridEdit.GetCell(index) as FrameworkElement, displayName + "[" + (index + 1).ToString() + "]")));
									}
								}
								else
								{
									TextBox textBox = control as TextBox;
									if (textBox != null)
									{
										ValidateTextBox(control, errorList, new ScalarVariableWrapper(scalar, variable, this));
									}
								}
							}
						}
					}
				}
		}


		private void ValidateTextBox(FrameworkElement control, List<WPFScalarFormErrorData> errorList, ScalarVariableWrapper scalarAndVariable)
		{
			WpfTextBoxScalarHelper scalarHelper = new WpfTextBoxScalarHelper(control as TextBox, this);
			if (!scalarHelper.ValidateTextBox(scalarAndVariable))
			{
				// The error names the text of the TextBlock or string Label just before the
				// control in its parent panel, falling back to the variable's current name.
				string name = FindPreviousLabel(control);
				if (string.IsNullOrEmpty(name))
				{
					name = scalarAndVariable.Variable.GetCurrentName(Preferences, "{0}", null);
				}
				errorList.Add(new WPFScalarFormErrorData(control, name));
			}
		}

		private string FindPreviousLabel(FrameworkElement control)
		{
			string result = null;
			if (control.Parent != null)
			{
				Panel parent = control.Parent as Panel;
				if (parent != null)
				{
					FrameworkElement previousElement = null;
					// The loop stops at the control, so previousElement is its immediate
					// predecessor. A control that comes first in its panel gets none.
					foreach (var element in parent.Children)
					{
						if (element == control)
						{
							break;
						}
						previousElement = element as FrameworkElement;
					}
					if (previousElement != null)
					{
						TextBlock textBlock = previousElement as TextBlock;
						if (textBlock != null)
						{
							result = textBlock.Text;
						}
						else
						{
							Label label = previousElement as Label;
							if (label != null)
							{
								result = label.Content as string;
							}
						}
					}
				}
			}
			return result;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Contains entire instruction group form.
		/// </summary>
		/// <value>The form.</value>
		public Panel Form { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates if updates of string scalar values e.g. directly in textboxes is disabled.
		/// </summary>
		/// <value><c>true</c> if update of string scalar values is disabled; otherwise, <c>false</c>.</value>
		public bool DisableDirectStringScalarUpdate { get; set; }

		/// <summary>
		/// True if we are in the middle of validating the editing control so that we don't go into a recursive loop when the scalar changes.
		/// </summary>
		/// <value><c>true</c> if is validating; otherwise, <c>false</c>.</value>
		private bool IsValidating { get; set; }
        // Holds the most recently used control to see if idle time has occurred.
        // We can't be sure that Leave will fire if the user tabs and a control loses
        // focus. Note that Control.ActiveControl does NOT behave the way you might
        // think, so it's not useful here.
        private FrameworkElement ActiveControl { get; set; }
        private DateTime TimeLastKeyPress { get; set; }
		private bool Initialized { get; set; }
		#endregion

		#region Public data conversion

		/// <summary>
		/// Loads a scalar's value into a control
		/// </summary>
		/// <param name="control">Control that is linked with a scalar by its name</param>
		public void DataToControl(FrameworkElement control)
		{
			if (control is TextBox)
			{
				DataToTextBox(control as TextBox, false);
			}
			else if (control is RichTextBox)
			{
				DataToRichTextBox(control as RichTextBox);
			}
			else if (control is CheckBox)
			{
				Scalar scalar = GetScalar(control);
				ScalarToCheckBox(control as CheckBox, scalar);
			}
			else if (control is RadioButton)
			{
				ScalarToRadioButton(control as RadioButton);
			}
			else if (control is IQuickPlot)
			{
				ScalarToQuickPlot(control as IQuickPlot);
			}
			else if (control is IEquationEdit)
			{
				ScalarToEquationEdit(control as IEquationEdit);
			}
			else if (control is IErrorDisplay)
			{
				ScalarToErrorDisplay(control as IErrorDisplay);
			}
			else if (control is IGridEdit)
			{
				ScalarToGridEdit(control as IGridEdit);
			}
			else if (control is TextBlock)
			{
				// 'e' and 'r' show the value and 'u' the variable text. 'd' TextBlocks keep what
				// FieldPatcher set at initialization.
				if (control.Name.Length > 0)
				{
					char descriptor = control.Name.ToLower()[control.Name.Length - 1];
					if (descriptor == 'e' || descriptor == 'r')
					{
						IVariableDisplay variable;
						Scalar scalar = GetScalar(control, out variable);
						ScalarToTextBlock(control as TextBlock, scalar, variable, descriptor);
					}
					else if (descriptor == 'd' || descriptor == 'u')
					{
						if (descriptor != 'd')
						{
							IVariableDisplay variable;
							Scalar scalar = GetScalar(control, out variable);
							ScalarToTextBlock(control as TextBlock, scalar, variable, descriptor);
						}
					}
				}
			}
			else if (control is Grid)
			{
				DataToGrid(control as Grid);
			}
			else if (control is ComboBox)
			{
				Scalar scalar = GetScalar(control);
				if (scalar != null)
				{
					(control as ComboBox).SelectedIndex = scalar.GetInt();
				}
			}
			else if (control is Slider)
			{
				IVariableDisplay variable;
				Scalar scalar = GetScalar(control, out variable);
				ScalarToSlider(control as Slider, scalar, variable);
			}
			else if (control is Label)
			{
				// Only labels ending in 'e' show scalar text; other labels are left unchanged.
				char linkType = control.Name.ToLower()[control.Name.Length - 1];
				if (linkType == 'e')
				{
					Scalar scalar = GetScalar(control);
					if (scalar != null)
					{
						(control as Label).Content = scalar.GetString();
						
						// adjust anything to do with the combo below this
                        object parent = control.Parent;
                        ComboBox comboBox = parent as ComboBox;
						if (comboBox != null)
						{
							int index = comboBox.Items.IndexOf(control);
							if (index >= 0)
							{
								if (index == comboBox.SelectedIndex)
								{
									// Deselect this control, update the name, and reselect it. Otherwise,
									// the name is not updated because the label is already selected.
									comboBox.SelectedIndex = -1;
									comboBox.SelectedIndex = index;
								}
							}
						}
					}
				}
			}
			else
			{
				DataToOtherControl(control);
			}
		}

		private void DataToRichTextBox(RichTextBox control)
		{
			Scalar scalar = GetScalar(control);
			ScalarToRichTextBox(control, scalar);
		}

		/// <summary>
		/// Places a new value from a control into its scalar
		/// </summary>
		/// <param name="control">Control that is linked with a scalar by its name</param>
		public bool ControlToData(FrameworkElement control)
		{
			// Controls of any other type are display-only here and report success without writing.
			bool success = true;
			if (control is TextBox)
			{
				success = TextBoxToScalar(control as TextBox);
			}
			else if (control is RichTextBox)
			{
				success = RichTextBoxToScalar(control as RichTextBox);
			}
			else if (control is CheckBox)
			{
				success = CheckBoxToScalar(control as CheckBox);
			}
			else if (control is RadioButton)
			{
				success = RadioButtonToScalar(control as RadioButton);
			}
            else if (control is Slider)
            {
                success = SliderToScalar(control as Slider);
            }
			return success;
		}

		#endregion

		#region Control initialization

		/// <summary>
		/// Sets a link between a control and a scalar based on the name of the control
		/// and loads the control based on that control's data type
		/// </summary>
		/// <param name="control">Control to attach</param>
		/// <param name="errorMessage">Accumulated error message in case there are problems resolving the reference to a scalar</param>
		/// <returns>The AppendErrorMessage with any error messages added</returns>
		public string InitializeControl(FrameworkElement control, string errorMessage, bool changingUnits)
		{
			// The name is lowercased here, so prefix tests, lookup names and the trailing
			// descriptor character all see lowercase text. control.Name itself is left as written.
			string name = control.Name.ToLower();
			int lengthBeforeIn = errorMessage.Length;
			// AttachScalarToControl stores the resolved id in control.Tag and appends to
			// errorMessage on any problem. The length comparison below treats any text appended
			// for this control as failure. A control whose indirect link only partly resolved
			// therefore keeps its Tag but is neither counted nor initialized.
			errorMessage = AttachScalarToControl(name, control, errorMessage);
			if (ControlIsLinked(control))
			{
				if (control.Tag != null)
				{
					if (errorMessage.Length == lengthBeforeIn)
					{
						// Counts only controls that linked without adding an error.
						ControlsLinked++;
						IVariableDisplay variable;
						Scalar scalar = GetScalar(control, out variable);
						char descriptor = name[name.Length - 1];
						// RadioButton is tested before ContentControl because it is one too and
						// needs its own index handling.
						if (control is TextBlock)
						{
							ScalarToTextBlock(control as TextBlock, scalar, variable, descriptor);
						}
                        else if (control is RadioButton)
						{
							errorMessage = InitializeRadioButton(control as RadioButton, scalar, variable, errorMessage);
						}
						else if (control is ContentControl)
						{
							if (descriptor == 'd' || descriptor == 'u')
							{
								if (descriptor != 'd')
									(control as ContentControl).Content = MakeText(variable, descriptor);
							}
							else if (control is Label && descriptor == 'e')
							{
								(control as ContentControl).Content = scalar.GetString();
							}
							if (control is CheckBox)
							{
								// The check box is set from the scalar before Checked and
								// Unchecked are hooked, so loading does not write back.
								DataToControl(control); // use the attached scalar to set the check box
								UpdateControlEnable(control, scalar.Id);
								(control as CheckBox).Checked -= CheckBoxChecked;
								(control as CheckBox).Checked += CheckBoxChecked;
								(control as CheckBox).Unchecked -= CheckBoxChecked;
								(control as CheckBox).Unchecked += CheckBoxChecked;
							}
							else if (control is IQuickPlot)
							{
								UpdateControlEnable(control, scalar.Id);
								errorMessage = InitializeQuickPlot((IQuickPlot)control, scalar, variable, errorMessage);
							}
							else if (control is IEquationEdit)
							{
								UpdateControlEnable(control, scalar.Id);
								errorMessage = InitializeEquationEdit(control as IEquationEdit, scalar, variable, errorMessage);
							}
							else if (control is IErrorDisplay)
							{
								UpdateControlEnable(control, scalar.Id);
								errorMessage = InitializeErrorDisplay(control as IErrorDisplay, scalar, variable, errorMessage);
							}
							else if (control is IGridEdit)
							{
								UpdateControlEnable(control, scalar.Id);
								errorMessage = GridEditHelper.InitializeGridEdit(control as IGridEdit, scalar, variable, errorMessage);
							}
							else if (control is Button)
							{
								// Buttons get no UpdateControlEnable here; InitializePushButton
								// decides this per id.
								errorMessage = InitializePushButton(control as Button, variable, errorMessage);
							}
						}
						else if (control is TextBoxBase)
						{
							InitializeTextBox(control, scalar, changingUnits);
						}
						else if (control is ItemsControl)
						{
							// combo box, list box, etc.
							InitializeItemsControl(control as ItemsControl, scalar, variable, descriptor);
							// After the items are built, DataToControl moves a ComboBox's
							// selection to the scalar's value.
							DataToControl(control);
							UpdateControlEnable(control, scalar.Id);
						}
						else if (control is Grid)
						{
							errorMessage = InitializeGrid(control, errorMessage, name);
						}
						else if (control is Slider)
						{
							errorMessage = InitializeSlider(control, scalar, variable, errorMessage);
						}
						else // some other control derived from the FrameworkElement class.
						{
							errorMessage = InitializeOtherControl(control, errorMessage, name);
						}
						// Collapses the control when its scalar is invisible. Nothing here makes a
						// collapsed control visible again.
						HideControl(control, scalar);
					}
				}
			}
			return (errorMessage);
		}

		/// <summary>
		/// Only text boxes get a tip; any other control, sliders included, gets null. Range text
		/// needs a numeric scalar with a range and limits. OverrideTip replaces it, and AppendTip
		/// is added to it or stands alone when there is no range text. A modified-range box can
		/// then replace the whole result.
		/// </summary>
		public string GetToolTip(FrameworkElement control)
		{
			string result = null;
			if (control is TextBox)
			{
				IVariableDisplay variable;
				Scalar scalar = GetScalar(control, out variable);
				if (scalar.IsNumeric)
				{
					if (scalar.HasRange && Limits != null)
					{
						result = LimitsPool.MakeRangeString(scalar, variable, Preferences, Limits);
					}
				}
				if (control is TextBoxWithToolTipOverride)
				{
					TextBoxWithToolTipOverride textBox = control as TextBoxWithToolTipOverride;
					if (!string.IsNullOrEmpty(textBox.OverrideTip))
					{
						result = textBox.OverrideTip;
					}
					else if (!string.IsNullOrEmpty(textBox.AppendTip))
					{
						result += textBox.AppendTip;
					}
				}
				TextBoxWithModifiedRange modifiedRangeBox = control as TextBoxWithModifiedRange;
				if (modifiedRangeBox != null)
				{
					result = GetToolTipModifiedRange(modifiedRangeBox, scalar, variable, result);
				}
			}
			return result;
		}

		private string GetToolTipModifiedRange(TextBoxWithModifiedRange modifiedRangeBox, Scalar scalar, IVariableDisplay variable, string text)
		{
			// Only boxes with an override range id or flags get different range text, and only
			// while GetDoCheckRange is true. Otherwise the text passed in is kept.
			if (!string.IsNullOrEmpty(modifiedRangeBox.OverriddenRangeId) || modifiedRangeBox.OverriddenFlags != 0)
			{
				Guid rangeId = GetOverriddenRangeId(modifiedRangeBox);
				if (GetDoCheckRange(modifiedRangeBox))
				{
					int overriddenFlags = GetOverriddenFlags(modifiedRangeBox);
					text = LimitsPool.MakeRangeString(scalar, variable, Preferences, Limits, overriddenFlags != 0, overriddenFlags, rangeId);
				}
			}
			return text;
		}

		public Guid GetOverriddenRangeId(TextBoxWithModifiedRange modifiedRangeBox)
		{
			Guid result = Guid.Empty;
			if (!string.IsNullOrEmpty(modifiedRangeBox.OverriddenRangeId))
			{
				// An unparseable id is logged and treated as Guid.Empty.
				if (!Guid.TryParse(modifiedRangeBox.OverriddenRangeId, out result))
				{
					System.Diagnostics.Trace.WriteLine("Failed to parse the overridden range id " + modifiedRangeBox.OverriddenRangeId);
					result = Guid.Empty;
				}
			}
			return result;
		}


		/// <summary>
		/// With no OnlyOverrideIfChecked, the override always applies. When a name is given, it
		/// applies only while that radio button is found and checked; a name resolving to any other
		/// control counts as unchecked.
		/// </summary>
		public bool GetDoCheckRange(TextBoxWithModifiedRange modifiedRangeBox)
		{
			bool doCheckRange = false;
			if (!string.IsNullOrEmpty(modifiedRangeBox.OnlyOverrideIfChecked))
			{
				RadioButton otherControl = FindControl(modifiedRangeBox.OnlyOverrideIfChecked, modifiedRangeBox) as RadioButton;
				if (otherControl != null)
				{
					if (otherControl.IsChecked == true)
					{
						doCheckRange = true;
					}
				}
			}
			else
			{
				doCheckRange = true;
			}
			return doCheckRange;
		}

		/// <summary>
		/// Initializes a form with controls and scalars. This assigns scalars to controls and sets the controls to the
		/// proper initial value.
		/// </summary>
		/// <param name="form">Form to initialize</param>
		/// <param name="changingUnits">If the user is changing units.  This is used in a variety of ways like the tab order or linking controls.</param>
		/// <returns>Any error messages that are found.</returns>
		public string InitializeForm(Panel form, string fullErrorMessage, bool changingUnits)
		{
			// Holding Shift while the form initializes puts each named control's Name in its
			// tooltip. InitializeControl runs afterwards and overwrites the tooltip of text boxes
			// and sliders.
			bool showingControlNames = (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift;
			if (form != null)
			{
				for (int index = 0; index < form.Children.Count; index++)
				{
					FrameworkElement element = form.Children[index] as FrameworkElement;
					if (element != null)
					{
						if (showingControlNames && !string.IsNullOrEmpty(element.Name))
						{
							element.ToolTip = new ToolTip { Content = element.Name };
                        }
						// Children are initialized before InitializeControl runs on the container
						// itself, so a linked container sees its contents already set up.
						if (element is Panel)
						{
							fullErrorMessage = InitializeForm(element as Panel, fullErrorMessage, changingUnits);
						}
						else if (element is HeaderedContentControl) // an explorerbar.xaml control
						{
							HeaderedContentControl panel = element as HeaderedContentControl;
							object content = panel.Content;
							if (content is Panel)
							{
								fullErrorMessage = InitializeForm(content as Panel, fullErrorMessage, changingUnits);
							}
							else if (content is FrameworkElement)
							{
								fullErrorMessage = InitializeControl(content as FrameworkElement, fullErrorMessage, changingUnits);
							}
							Expander expander = element as Expander;
							if (expander != null)
							{
								// An Expander's header panel is initialized as well as its
								// content.
								Panel headerContent = expander.Header as Panel;
								if (headerContent != null)
								{
									fullErrorMessage = InitializeForm(headerContent, fullErrorMessage, changingUnits);
								}
							}
						}
						else if (element is ItemsControl) // super combo
						{
							if (element is CSuperCombo)
								form.Tag = this; // set it so we know to update it later
							ItemsControl view = element as ItemsControl;
							foreach (Object child in view.Items)
							{
								if (child is Panel)
								{
									fullErrorMessage = InitializeForm(child as Panel, fullErrorMessage, changingUnits);
								}
								else if (child is FrameworkElement)
								{
									fullErrorMessage = InitializeControl(child as FrameworkElement, fullErrorMessage, changingUnits);
								}
							}
						}
						else
						{
							Panel userControlMasterPanel = GetUserControlMasterPanel(element);
							if (userControlMasterPanel != null)
							{
								fullErrorMessage = InitializeForm(userControlMasterPanel, fullErrorMessage, changingUnits);
							}
						}
						fullErrorMessage = InitializeControl(element, fullErrorMessage, changingUnits);
					}
				}
			}
			return fullErrorMessage;
		}

		/// <summary>
		/// Depth-first search where the first match wins. An element's descendants are searched
		/// before its own name, Expanders search content before header, and names compare
		/// case-sensitively.
		/// </summary>
		public FrameworkElement FindControl(string controlName, Panel form)
		{
			FrameworkElement result = null;
			foreach (FrameworkElement element in form.Children)
			{
				if (element is Panel)
				{
					result = FindControl(controlName, element as Panel);

				}
				else if (element is Expander) // an explorerbar.xaml control
				{
					Expander panel = element as Expander;
					object content = panel.Content;
					if (content is Panel)
					{
						result = FindControl(controlName, content as Panel);
					}
					if (result == null)
					{
						// only happens if content panel didn't work
						Panel header = panel.Header as Panel;
						if (header != null)
						{
							result = FindControl(controlName, header);
						}
					}
				}
				else if (element is HeaderedContentControl) // an explorerbar.xaml control
				{
					HeaderedContentControl panel = element as HeaderedContentControl;
					object content = panel.Content;
					if (content is Panel)
					{
						result = FindControl(controlName, content as Panel);
					}
					else if (content is FrameworkElement && (content as FrameworkElement).Name == controlName)
					{
						result = content as FrameworkElement;
					}
				}
				else if (element is ItemsControl) // super combo
				{
					ItemsControl view = element as ItemsControl;
					foreach (Object child in view.Items)
					{
						if (child is Panel)
						{
							result = FindControl(controlName, child as Panel);
							if (result != null)
							{
								break;
							}
						}
						else if (child is FrameworkElement)
						{
							if ((child as FrameworkElement).Name == controlName)
							{
								result = child as FrameworkElement;
								break;
							}
						}
					}
				}
				else
				{
					Panel userControlMasterPanel = GetUserControlMasterPanel(element);
					if (userControlMasterPanel != null)
					{
						result = FindControl(controlName, userControlMasterPanel);
					}
				}
				if (result == null)
				{
					if (element.Name == controlName)
					{
						result = element;
					}
				}
				if (result != null)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Update the control a scalar is linked to.  Most likely the value has changed by another form or part of the core application and we need to be updated.
		/// </summary>
		/// <param name="control">Control to update.</param>
		public void UpdateControl(FrameworkElement control)
		{
			if (ControlIsLinked(control))
			{
				if (control.Tag != null)
				{
					DataToControl(control);
				}
			}
		}

		/// <summary>
		/// Update the control if a scalar is linked to it and its value changed.  Ideally the processing in this method should be very fast so we don't
		/// spend much time blocked in the controls Form that is instantiating the change.
		/// </summary>
		/// <param name="control">Control to check for an update.</param>
		/// <param name="scalarIds">List the scalar ids that have changed</param>
		public void UpdateControl(FrameworkElement control, List<Guid> scalarIds)
		{
			if (ControlIsLinked(control))
			{
				if (control.Tag != null)
				{
					List<Scalar> scalars = GetScalars(control);
					if (scalars != null)
					{
						bool refreshed = false;
						// Refreshes once when any of the control's scalars is among the changed
						// ids; the loop stops after the first hit.
						foreach (Guid scalarId in scalarIds)
						{
							if (scalars.Any(scalar => scalar.Id == scalarId))
							{
								DataToControl(control);
								refreshed = true;
							}
							if (refreshed)
							{
								break; // no need to scan anymore
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Update the contents of an items control if it is linked to a variable with the passed id.
		/// This is very specific to this kind of events, but was a necessary addition to the class.
		/// This must check both the indirect variables and the base variables.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="variableId"></param>
		public void UpdateControl(FrameworkElement control, Guid variableId)
		{
			// check all linked controls to see if they include the id
			if (ControlIsLinked(control))
			{
				if (control.Tag != null)
				{
					// Compared with the resolved variable, which for an indirect link may come
					// from the modifying scalar. Only items controls are rebuilt.
					IVariableDisplay scalarVariable;
					Scalar scalar = GetScalar(control, out scalarVariable);
					if (scalarVariable != null)
					{
						if (scalarVariable.Id == variableId)
						{
							if (control is ItemsControl)
							{
								// combo box, list box, etc.
								char descriptor = control.Name[control.Name.Length - 1];
								InitializeItemsControl(control as ItemsControl, scalar, scalarVariable, descriptor);
								DataToControl(control);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Initialize a form after all controls and the form are created.  This attaches the scalars to the form of the controls and
		/// sets a proper initial state for all connected controls.
		/// </summary>
		/// <param name="form">Form to initialize.</param>
		public string InitializeForm(Panel form, bool changingUnits = false)
		{
			string errorMessage = string.Empty;
			errorMessage = InitializeForm(form, errorMessage, changingUnits);
			// Initialized lets OnLimitsChanged validate only after the first full initialization.
			Initialized = true;
			return (errorMessage);
		}

		/// <summary>
		/// Sends scalar data to all controls in a form
		/// </summary>
		/// <param name="form">Form containing the controls</param>
		public void UpdateForm(Panel form)
		{
			// Refreshes every linked control whatever changed. Unlike the overload taking
			// scalarIds, form must not be null here.
			foreach (FrameworkElement element in form.Children)
			{
				if (element is Panel)
				{
					UpdateForm(element as Panel);
				}
				if (element is Expander) // an explorerbar.xaml control
				{
					Expander panel = element as Expander;
					object content = panel.Content;
					if (content is Panel)
					{
						UpdateForm(content as Panel);
					}
					Panel header = panel.Header as Panel;
					if (header != null)
					{
						UpdateForm(header);
					}
				}
				else if (element is HeaderedContentControl) // an explorerbar.xaml control
				{
					HeaderedContentControl panel = element as HeaderedContentControl;
					object content = panel.Content;
					if (content is Panel)
					{
						UpdateForm(content as Panel);
					}
					else if (content is FrameworkElement)
					{
						UpdateControl(content as FrameworkElement);
					}
				}
				else if (element is ItemsControl) // super combo -- should we not really have to do this for other itemscontrols?
				{
					ItemsControl view = element as ItemsControl;
					foreach (Object child in view.Items)
					{
						if (child is Panel)
						{
							UpdateForm(child as Panel);
						}
						else if (child is FrameworkElement)
						{
							UpdateControl(child as FrameworkElement);
						}
					}
				}
				else if (element is UserControl)
				{
					if (((UserControl)element).FindName(MasterPanelName) != null)
					{
						UpdateForm(((UserControl)element).FindName(MasterPanelName) as Panel);
					}
				}
				UpdateControl(element);
			}
		}

		/// <summary>
		/// Sends scalar data to all controls in a form if their scalar is one of the passed scalarIds.
		/// </summary>
		/// <param name="form">Form containing the controls</param>
		/// <param name="scalarIds">List of scalar ids that have changed.</param>
		public void UpdateForm(Panel form, List<Guid> scalarIds)
		{
			if (form != null)
			{
				foreach (FrameworkElement element in form.Children)
				{
					if (element is Panel)
					{
						UpdateForm(element as Panel, scalarIds);
					}
					if (element is Expander) // an explorerbar.xaml control
					{
						Expander panel = element as Expander;
						object content = panel.Content;
						if (content is Panel)
						{
							UpdateForm(content as Panel, scalarIds);
						}
						Panel header = panel.Header as Panel;
						if (header != null)
						{
							UpdateForm(header, scalarIds);
						}
					}
					else if (element is HeaderedContentControl) // an explorerbar.xaml control
					{
						HeaderedContentControl panel = element as HeaderedContentControl;
						object content = panel.Content;
						if (content is Panel)
						{
							UpdateForm(content as Panel, scalarIds);
						}
						else if (content is FrameworkElement)
						{
							UpdateControl(content as FrameworkElement, scalarIds);
						}
					}
					else if (element is ItemsControl) // super combo -- should we not really have to do this for other itemscontrols?
					{
						ItemsControl view = element as ItemsControl;
						foreach (Object child in view.Items)
						{
							if (child is Panel)
							{
								UpdateForm(child as Panel, scalarIds);
							}
							else if (child is FrameworkElement)
							{
								UpdateControl(child as FrameworkElement, scalarIds);
							}
						}
					}
					else if (element is UserControl)
					{
						if (((UserControl)element).FindName(MasterPanelName) != null)
						{
							UpdateForm(((UserControl)element).FindName(MasterPanelName) as Panel, scalarIds);
						}
					}
					UpdateControl(element, scalarIds);
				}
			}
		}

		/// <summary>
		/// Update the contents of an ItemsControl in a form that uses a specific variable.
		/// </summary>
		/// <param name="form"></param>
		/// <param name="variableId"></param>
		public void UpdateForm(Panel form, Guid variableId)
		{
			foreach (FrameworkElement element in form.Children)
			{
				if (element is Panel)
				{
					UpdateForm(element as Panel, variableId);
				}
				if (element is Expander) // an explorerbar.xaml control
				{
					Expander panel = element as Expander;
					object content = panel.Content;
					if (content is Panel)
					{
						UpdateForm(content as Panel, variableId);
					}
					Panel header = panel.Header as Panel;
					if (header != null)
					{
						UpdateForm(header, variableId);
					}
				}
				else if (element is HeaderedContentControl) // an explorerbar.xaml control
				{
					HeaderedContentControl panel = element as HeaderedContentControl;
					object content = panel.Content;
					if (content is Panel)
					{
						UpdateForm(content as Panel, variableId);
					}
					else if (content is FrameworkElement)
					{
						UpdateControl(content as FrameworkElement, variableId);
					}
				}
				else if (element is ItemsControl) // super combo -- should we not really have to do this for other itemscontrols?
				{
					ItemsControl view = element as ItemsControl;
					foreach (Object child in view.Items)
					{
						if (child is Panel)
						{
							UpdateForm(child as Panel, variableId);
						}
						else if (child is FrameworkElement)
						{
							UpdateControl(child as FrameworkElement, variableId);
						}
					}
				}
				else if (element is UserControl)
				{
					if (((UserControl)element).FindName(MasterPanelName) != null)
					{
						UpdateForm(((UserControl)element).FindName(MasterPanelName) as Panel, variableId);
					}
				}
				UpdateControl(element, variableId);
			}
		}

		/// <summary>
		/// Update the form to see if controls should be enabled or disabled.
		/// </summary>
		/// <param name="form">Form to check.</param>
		public void UpdateFormEnable(Panel form)
		{
			// One transaction on the scalar pool spans the whole walk; nested panels open further
			// transactions through recursion.
			using (Transaction trans = Transaction.On(Scalars))
			{
				for (int index = 0; index < form.Children.Count; index++)
				{
					FrameworkElement element = (FrameworkElement)form.Children[index];
					if (element is Panel)
					{
						UpdateFormEnable(element as Panel);
					}
					else if (element is HeaderedContentControl) // an explorerbar.xaml control
					{
						HeaderedContentControl panel = element as HeaderedContentControl;
						object content = panel.Content;
						if (content is Panel)
						{
							UpdateFormEnable(content as Panel);
						}
						else if (content is FrameworkElement)
						{
							UpdateControlEnableIfLinked(content as FrameworkElement);
						}
					}
					else if (element is ItemsControl) // super combo
					{
						ItemsControl view = element as ItemsControl;
						foreach (Object child in view.Items)
						{
							if (child is Panel)
							{
								UpdateFormEnable(child as Panel);
							}
							else if (child is FrameworkElement)
							{
								UpdateControlEnableIfLinked(child as FrameworkElement);
							}
						}
					}
					else if (element is UserControl)
					{
						if (((UserControl)element).FindName(MasterPanelName) != null)
						{
							UpdateFormEnable(((UserControl)element).FindName(MasterPanelName) as Panel);
						}
					}
					UpdateControlEnableIfLinked(element);
				}
			}
		}


		/// <summary>
		/// Confirm that all values on a form are within a valid range.  This can occur when values
		/// are driven by hardware and the allowable range changes as the hardware changes, or if the
		/// values are interdependent.
		/// </summary>
		/// <param name="form">Form in which to check the ranges.</param>
		/// <returns>List of errors detected</returns>
		public List<WPFScalarFormErrorData> ValidateForm(Panel form)
		{
			List<WPFScalarFormErrorData> errorList = new List<WPFScalarFormErrorData>();
			// A null range list means every visible, enabled linked control is checked.
			ValidateForm(form, errorList, null);
			return errorList;
		}

		#endregion

		#region Focus

        public void SetFocusOnControl(FrameworkElement control)
		{
            ShowControl(control);
            control.Focus();
		}

		/// <summary>
		/// Traces up the Control.Parent chain until either the Form is hit or there are no more parents.
		/// It checks each parent; if the parent is collapsed, it expands it. You can get away with
		/// just expanding the first component of the heirarchy for most containers, but expanders seem
		/// to be hierarchical--you have to expand the each collapsed control going up. You can check
		/// if a control is visible by going up the parent hierarchy and checking if it's visible for
		/// each level, but there's no good way to make a sequence of invisible controls visible
		/// because there's no right or left property for Visibility for a UIElement. You can ShowDialog
		/// a child of the collapsed control to (which seems useful if a parent is collapsed) or create
		/// an event handler for the collapsed parent to dynamically expand it when its children require
		/// interaction. This static utility function is provided for convenience.
		/// </summary>
		/// <param name="control">Control to Show if it's visible</param>
		public void ShowControl(FrameworkElement control)
		{
			// Expands every Expander up the parent chain, not only the nearest, since a collapsed
			// outer expander hides an expanded inner one.
			FrameworkElement parent = control.Parent as FrameworkElement;
			while (parent != null)
			{
				Expander expander = parent as Expander;
				if (expander != null)
				{
					expander.IsExpanded = true;
				}
				parent = parent.Parent as FrameworkElement;
			}
		}

		#endregion

		#region Override CScalarsToControlHelper

		/// <summary>
		/// Dispose of any allocated resources.
		/// </summary>
		/// <param name="form">Form on which the helper was used.</param>
		public void Dispose(Panel form)
		{
			// Callbacks are removed while Tags are still set, because RemoveCallBacksFromControl
			// needs the scalar, and for buttons the variable id, to know which handler to detach.
			// The idle client is then dropped in case typing was in progress.
			RemoveCallBacksFromControls(form);
			App.IdleScheduler.RemoveClientForIdleProcessing(new EventHandler(OnIdleTick));
			Dispose();
		}

		public void RemoveCallBacksFromControl(FrameworkElement control)
		{
			if (ControlIsLinked(control))
			{
				if (control.Tag != null)
				{
					if (control is TextBlock) // since there is no property, there's no state information and thus no events.
					{
					}
					else if (control is RadioButton)
					{
						(control as RadioButton).Checked -= RadioButtonChecked;
					}
					else if (control is ContentControl) // includes both display related controls and buttons
					{
						if (control is CheckBox)
						{
							(control as CheckBox).Checked -= CheckBoxChecked;
							(control as CheckBox).Unchecked -= CheckBoxChecked;
						}
						else if (control is IQuickPlot)
						{
						}
						else if (control is IEquationEdit)
						{
							IEquationEdit editor = control as IEquationEdit;
							FrameworkElement editControl = editor.EditControl as FrameworkElement;
							if (editControl != null)
								editControl.LostFocus -= EquationEditFocusLost;
						}
						else if (control is IErrorDisplay)
						{
						}
						else if (control is IGridEdit)
						{
							GridEditHelper.RemoveCallBacksFromControl(control);
						}
						else if (control is Button)
						{
							IVariableDisplay variable;
							GetScalar(control, out variable);
							Button pushButton = control as Button;
							// Mirrors InitializePushButton: the same ids and handler fields, which
							// must still hold the delegates that were attached.
							if (variable.Id == ScalarIds.SamplePath && FilePathButtonClick != null)
							{
								pushButton.Click -= FilePathButtonClick;
							}
							else if (variable.Id == ScalarIds.SamplePathClear && FilePathClearButtonClick != null)
							{
								pushButton.Click -= FilePathClearButtonClick;
							}
							else if (variable.Id == ScalarIds.SampleTemplate && TemplateButtonClick != null)
							{
								pushButton.Click -= TemplateButtonClick;
							}
							else if (variable.Id == ScalarIds.PathLookupButton)
							{
								pushButton.Click -= PathLookupButtonClick;
							}
							else if (variable.Id == ScalarIds.TextFileLoadButton)
							{
								pushButton.Click -= TextFileLoadButtonClick;
							}
						}
					}
					else if (control is TextBoxBase)
					{
						control.LostFocus -= ControlLostFocus;
						if (!(control is System.Windows.Controls.RichTextBox))
						{
							TextBoxBase textBoxBase = control as TextBoxBase;
							textBoxBase.TextChanged -= ControlTextChanged; // track changes
							textBoxBase.KeyUp -= TextBoxKeyUp;
						}
                        control.ToolTipOpening -= ControlToolTipOpening;
					}
					else if (control is ItemsControl) // combo box, list box, etc.
					{
						Selector selector = control as Selector;
						if (selector != null)
						{
							selector.SelectionChanged -= SelectorSelectionChanged;
						}
					}
					else if (control is Slider)
					{
						(control as Slider).ValueChanged -= SliderValueChanged;
						control.ToolTipOpening -= ControlToolTipOpening;
					}
					else if (control is Grid)
					{
					}
				}
			}
			// Tag is cleared for every visited control, linked or not, so none resolves to a
			// scalar after disposal.
			control.Tag = null;
		}

		/// <summary>
		/// Scan the event array arguments from a scalars changed event and see which ids have been changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The argument.</param>
		public static List<Guid> GetScalarIdsFromScalarsChangedEvents(object sender, MultipleEventArgs e)
		{
			List<Guid> scalarIds = new List<Guid>();
			for (int index = 0; index < e.Count; index++)
			{
				// Each id is collected once, in event order. Diminished-array events contribute
				// their ScalarId, and a pool visibility change stands for every scalar through
				// ScalarsPlaceholder.
				Guid changeId = ScalarEventHelper.GetScalarIdFromEventArgs(e[index]);
				if (changeId == Guid.Empty)
				{
					ScalarArrayDiminishedEventArgs args = e[index] as ScalarArrayDiminishedEventArgs;
					if (args != null)
					{
						changeId = args.ScalarId;
					}
					else
					{
						ScalarVisibilityChangedInPoolEventArgs visibilityArgs = e[index] as ScalarVisibilityChangedInPoolEventArgs;
						if (visibilityArgs != null)
						{
							changeId = ScalarIds.ScalarsPlaceholder;
						}
					}
				}
				if (changeId != Guid.Empty)
				{
					if (!scalarIds.Contains(changeId))
					{
						scalarIds.Add(changeId);
					}
				}
			}

			// Now if the scalarIds contains "scalars", we update everything
			ScalarPool pool = sender as ScalarPool;
			if (pool != null)
			{
				// When the sender is a ScalarPool, the placeholder is replaced by every scalar id
				// in the pool, read under a transaction on the pool and on each bucket. With any
				// other sender the placeholder stays in the list.
				if (scalarIds.Contains(ScalarIds.ScalarsPlaceholder))
				{
					scalarIds.Remove(ScalarIds.ScalarsPlaceholder);
					using (Transaction trans = Transaction.On(pool))
					{
						foreach (ScalarBucket bucket in pool)
						{
							using (Transaction bucketTrans = Transaction.On(bucket))
							{
								foreach (Scalar scalar in bucket)
								{
									if (!scalarIds.Contains(scalar.Id))
									{
										scalarIds.Add(scalar.Id);
									}
								}
							}
						}
					}
				}
			}
			return (scalarIds);
		}

		/// <summary>
		/// Perform any action needed when the limits are changed.
		/// </summary>
		/// <param name="rangeIdsChanged">The range ids that are changed.</param>
		protected override void OnLimitsChanged(List<Guid> rangeIdsChanged)
		{
			// Base handling runs first. Once the form is initialized, only controls affected by
			// the changed range ids are revalidated, and the error list stays local to this call.
			base.OnLimitsChanged(rangeIdsChanged);
			if (Initialized)
			{
				List<WPFScalarFormErrorData> errorList = new List<WPFScalarFormErrorData>();
				ValidateForm(Form, errorList, rangeIdsChanged);
			}
		}

		/// <summary>
		/// Handles variable changing on another thread.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Variable event arguments</param>
		protected override void LocalVariableChanged(object sender, VariableEventArgs e)
		{
			// Same marshaling as scalar_Changed: queued with BeginInvoke when the parent needs it,
			// otherwise run inline.
			if (Parent != null && Parent.InvokeRequired)
			{
				Parent.BeginInvoke(new VariableChangedDelegate(VariableChanged), new object[] { e });
			}
			else
			{
				VariableChanged(e);
			}
		}

		#endregion

		/// <summary>
		/// Extracts the link scalar name from a name.  There may be seperators removed if present.
		/// </summary>
		/// <param name="name">Name to extract from.</param>
		/// <returns>Extracted name, could be empty if no name is present.</returns>
		protected string ExtractLinkScalarName(string name)
		{
			// Same trimming as AttachScalarLinkControl, except that a result of one character or
			// less is returned as is.
			string shortName = name.Substring(LinkText.Length, name.Length - LinkText.Length - 1);
			if (shortName.Length > 1)
			{
				shortName = shortName.Replace("_", String.Empty);
			}
			return (shortName);
		}

		/// <summary>
		/// Returns null when the element is not a UserControl or has no panel with that name.
		/// </summary>
		private Panel GetUserControlMasterPanel(FrameworkElement element)
		{
			UserControl userControl = element as UserControl;
			if (userControl != null)
			{
				return userControl.FindName(MasterPanelName) as Panel;
			}
			return null;
		}

		/// <summary>
		/// Determines whether the specified form has a 'MasterPanel' as child element.
		/// </summary>
		/// <param name="form">The form.</param>
		/// <returns><c>true</c> if the form has a master panel; otherwise, <c>false</c>.</returns>
		public static bool HasMasterPanel(Panel form)
		{
			// Only the form itself and its direct UserControl children are checked, not deeper
			// levels.
			if (form.Name == MasterPanelName)
				return (true);
			foreach (FrameworkElement element in form.Children)
			{
				var userControl = element as UserControl;
				if (userControl != null)
				{
					Panel masterPanel = userControl.FindName(MasterPanelName) as Panel;
					if (masterPanel != null)
					{
						return (true);
					}
				}
			}
			return (false);
		}
	}
	#endregion
}
