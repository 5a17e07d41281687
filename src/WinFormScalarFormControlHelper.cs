/*
 * Keeps WinForms controls in step with entries in the scalar pool. Controls are bound by name:
 * InitializeForm walks a panel tree, resolves each name to a scalar Guid stored in Tag, fills the
 * control and hooks its change events. Values then flow both ways: edits go back to scalars
 * through ControlToData and the event handlers, and pool change notifications queue scalar ids
 * under a lock. A periodic idle tick refreshes only the controls bound to those ids. The tick
 * skips a control that is still being typed in and can commit it after a typing timeout.
 * InitializeForm(Panel) must run first, because the idle refresh, limit updates and the
 * id-filtered walks all work from the stored Form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Misc.CustomControls;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.FormHelper
{
    /// <summary>
    /// Has methods to set data in and out of WinForm controls to and from the Scalar/Variable system.
    /// The controls should use a Linked naming convention or have a particular GUID in the Tag window
    /// </summary>
    public class WinFormScalarFormControlHelper : CScalarFormControlHelper
    {
        #region Fields

        /// <summary>
        /// Root panel of the bound form, set by InitializeForm(Panel) or Form. The idle refresh and
        /// OnLimitsChanged work from it, and UpdateControls and ValidateControls do nothing while
        /// it is null.
        /// </summary>
        private Panel _form;
        /// <summary>
        /// Held here and also handed to ErrorHandler through the ErrorProvider setter. While it is
        /// null, SetError and ClearError do nothing.
        /// </summary>
        private ErrorProvider _errorProvider;

        /// <summary>
        /// Set only for the span of RichTextBoxToScalar. While it is true, ScalarToRichTextBox
        /// leaves the text alone, so a refresh reached on this thread while the scalar is being set
        /// cannot overwrite what the user typed.
        /// </summary>
        private bool _isValidating;
        /// <summary>
        /// Lock object that guards _updateList, which pool events fill and OnIdleTick drains, and
        /// the timeout check on ActiveControl in OnIdleTick.
        /// </summary>
        private readonly object _key = new object();

        /// <summary>
        /// Ids of scalars that changed since the last idle tick, with no duplicates. OnIdleTick
        /// swaps in a fresh list rather than clearing this one, so it can work on the old list
        /// outside the lock.
        /// </summary>
        private List<Guid> _updateList = new List<Guid>();

        #endregion

        #region Events

        /// <summary>
        /// These three handlers are read only while push buttons are initialized (see
        /// InitializePushButton). A handler assigned after InitializeForm has run is therefore
        /// never attached to its button.
        /// </summary>
        public EventHandler TemplateButtonClick = null;
        public EventHandler FilePathButtonClick = null;
        public EventHandler FilePathClearButtonClick = null;
        
        /// <summary>
        /// This event is raised if the HandleActiveControlTimeout is true and a value
        /// is entered and accepted in this class rather than in the controls ControlLostFocus event procedure.
        /// </summary>
        public event EventHandler<ValueEnteredEventArgs> ValueEnteredAfterTimeout;
        #endregion

        #region Properties

        /// <summary>
        /// Shared tool tip for bound text boxes and up-downs. Its Popup handler recomputes the
        /// range text each time a tip opens, so the tip follows limit changes.
        /// </summary>
        private ToolTip ToolTip { get; set; }

        /// <summary>
        /// Created in the constructor and also handed to the base class as ControlsInError.
        /// SetError and ClearError record controls in it by Name, so two controls with the same
        /// Name share one entry.
        /// </summary>
        internal WinFormsControlsInError ErrorHandler { get; private set; }

        /// <summary>
        /// Setting this property also passes the provider to ErrorHandler. ErrorHandler is built in
        /// the constructor while _errorProvider is still null, so this setter is how ErrorHandler
        /// gets a provider. Dispose sets the property to null, which clears it in both places.
        /// </summary>
        public ErrorProvider ErrorProvider
        {
            get { return _errorProvider; }
            set
            {
                _errorProvider = value;
                if (ErrorHandler != null)
                {
                    ErrorHandler.ErrorProvider = value;
                }
            }
        }

        /// <summary>
        /// Plain accessor for _form. Setting it by hand has the same effect on idle refresh and
        /// limit handling as InitializeForm(Panel).
        /// </summary>
        public Panel Form
        {
            get { return _form; }
            set { _form = value; }
        }

        /// <summary>
        /// If true, then this class will attempt to timeout for
        /// allowing values entered in an edit control to be processed.
        /// </summary>
        public bool HandleActiveControlTimeout { get; set; }

        /// <summary>
        /// The text box the user last typed in, set by ControlKeyPress. It is cleared by
        /// ControlLostFocus, ClearActiveControl or a timeout. While it is set, OnIdleTick does not
        /// refresh that control.
        /// </summary>
        private Control ActiveControl { get; set; }

        /// <summary>
        /// Time of the last key press in ActiveControl. OnIdleTick compares DateTime.Now against it
        /// to detect a typing timeout.
        /// </summary>
        private DateTime TimeLastKeyPress { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public WinFormScalarFormControlHelper(ScalarPool scalars, IVariablesHandler variablesHandler,
            IVariablePreferences preferences, List<ILimitsPool> limits,
            IScalarsEditable scalarsEditable, int viewType, Control parent)
            : base(scalars, variablesHandler, preferences, limits, scalarsEditable, viewType, parent)
        {
            // The error handler gets _errorProvider here, which is still null at this point. It
            // also becomes the base class's ControlsInError. The next statement registers
            // OnIdleTick with the application's idle scheduler, passing a 500-millisecond
            // TimeSpan, and Dispose removes that registration.
            ErrorHandler = new WinFormsControlsInError { ErrorProvider = _errorProvider };
            ControlsInError = ErrorHandler;

            //Create  the idle scheduler
            MainApp.App.IdleScheduler.AddClientForIdleProcessing(5, new TimeSpan(0, 0, 0, 0, 500), OnIdleTick);

            LimitsIdsToHandle = new List<Guid>();

            // The Popup handler rebuilds the range text just before each tip shows. GetToolTip
            // therefore reflects the current limits, not the limits at the time the form was
            // initialized.
            ToolTip = new ToolTip();
            ToolTip.Popup += ControlToolTipOpening;
        }

        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Sends the data from the Scalar pool to the specified control. 
        /// </summary>
        /// <remarks>
        /// The form helper attaches the control to a scalar by the naming convention or 
        /// attached to a <see cref="Guid"/> using the <see cref="ScalarManager2.Register"/> method.
        /// There also must be a scalar and variable for the scalar value and variable naming convention
        /// or <see cref="Guid"/> so it can be mapped the scalar value and variable control.
        /// </remarks>
        /// <param name="control"></param>
        public void DataToControl(Control control)
        {
            // Rejects a null control up front, before any property of it is touched.
            CheckParameter.ForNull(control, null);

            // Data from the Scalar system to the GUI
            try
            {
                // The control must be touched only on the thread that created it. Calls from other
                // threads are queued with BeginInvoke and return at once without waiting. Any
                // failure then happens later on the UI thread, inside that queued call's own
                // catch.
                if (control.InvokeRequired)
                {
                    control.BeginInvoke(new DataToControlDelegate(DataToControl), control);
                    return;
                }

                // This test stands apart from the else-if chain below. A TextBox matches none of
                // the later types, because RichTextBox and NumericUpDown do not derive from
                // TextBox, so it falls through the chain untouched. Unboxing a null Tag to Guid
                // throws, which lands in the catch and is only logged.
                if (control is TextBox)
                {
                    // Text Boxes could be entering a list of numbers for the control, so treat all as variables
                    ScalarVariableWrapper scalarAndVariable = GetScalarAndVariable((Guid)control.Tag);
                    ScalarToTextBox(control as TextBox, scalarAndVariable);
                }

                // Each remaining branch reads the bound scalar from the Guid in Tag and hands it
                // to a type-specific writer. Buttons and list controls other than ComboBox, and
                // any other control type, fall through and are left unchanged.
                if (control is NumericUpDown)
                {
                    ScalarVariableWrapper scalarAndVariable = GetScalarAndVariable((Guid)control.Tag);
                    ScalarToNumericUpDown(control as NumericUpDown, scalarAndVariable);
                }
                else if (control is RichTextBox)
                {
                    Scalar scalar = GetScalar((Guid)control.Tag);
                    ScalarToRichTextBox(control as RichTextBox, scalar);
                }
                else if (control is CheckBox)
                {
                    Scalar scalar = GetScalar((Guid)control.Tag);
                    ScalarToCheckBox(control as CheckBox, scalar);
                }
                else if (control is RadioButton)
                {
                    ScalarToRadioButton(control as RadioButton);
                }
                else if (control is Label)
                {
                    // The last letter of the lower-cased Name selects what a label shows. Only
                    // labels ending in 'e' or 'v' are refreshed here, while InitializeControl
                    // fills labels with any descriptor once. For example, "linkRateV" ends in 'v'
                    // and gets value plus units, while a units-only label ending in 'u' is never
                    // refreshed.
                    if (control.Name.Length > 0)
                    {
                        char descriptor = control.Name.ToLower()[control.Name.Length - 1];
                        if (descriptor == 'e' || descriptor == 'v')
                        {
                            IVariableDisplay variable;
                            Scalar scalar = GetScalar((Guid)control.Tag, out variable);
                            ScalarToLabel(control as Label, scalar, variable, descriptor);
                        }
                    }
                }
                else if (control is ControlViewButton)
                {
                    IVariableDisplay variable;
                    Scalar scalar = GetScalar((Guid)control.Tag, out variable);
                    ScalarToControlButton(control as ControlViewButton, scalar, variable);
                }
                else if (control is ComboBox)
                {
                    // Index values based on 0
                    ComboBox comboBox = control as ComboBox;

                    // The scalar's integer value is the zero-based item index. A value outside the
                    // item range leaves the selection unchanged. For example, with 3 items and a
                    // value of 5, the selection stays where it was.
                    Scalar scalar = GetScalar((Guid)control.Tag);
                    if (scalar != null && comboBox.Items.Count > 0)
                    {
                        int index = scalar.GetInt();
                        if (index >= 0 && index < comboBox.Items.Count)
                        {
                            comboBox.SelectedIndex = index;
                        }
                    }
                }
                else if (control is ProgressBar)
                {
                    Scalar scalar = GetScalar((Guid)control.Tag);
                    ScalarToProgressBar(control as ProgressBar, scalar);
                }
                else if (control is TrackBar)
                {
                    IVariableDisplay variable;
                    Scalar scalar = GetScalar((Guid)control.Tag, out variable);
                    ScalarToTrackBar(control as TrackBar, scalar, variable);
                }
                else if (control is CalroVex.Misc.CustomControls.RangerControl)
                {
                    ScalarToRangerControl(control as CalroVex.Misc.CustomControls.RangerControl);
                }
            }
            catch (Exception e)
            {
                // Failures are reported with the control's name through NotifyNoDialog and are not
                // passed on, so one bad control does not stop an update walk.
                NotifyNoDialog(NotificationNumber.DataToControlFail, Properties.Resources.DataToControlFail, control, e);
            }
        }

        /// <summary>
        /// Sends the data from the GUI to the Scalars. 
        /// </summary>
        /// <remarks>
        /// The form helper attaches the control to a scalar by the naming convention or 
        /// attached to a <see cref="Guid"/> using the <see cref="ScalarManager2.Register"/> method.
        /// There also must be a scalar and variable for the scalar value and variable naming convention
        /// or <see cref="Guid"/> so it can be mapped the scalar value and variable control.
        /// </remarks>
        /// <param name="control"></param>
        public bool ControlToData(Control control)
        {
            // Starts as true, so control types that are not handled here count as passed.
            // TrackBarToScalar returns nothing, so a track bar also passes unless it throws. Any
            // exception turns the result to false.
            bool passed = true;
            try
            {
                // Data from the GUI to the Scalar system
                if (control is TextBox)
                {
                    passed = TextBoxToScalar(control as TextBox);
                }
                else if (control is NumericUpDown)
                {
                    passed = NumericUpDownToScalar(control as NumericUpDown);
                }
                else if (control is RichTextBox)
                {
                    passed = RichTextBoxToScalar(control as RichTextBox);
                }
                else if (control is CheckBox)
                {
                    passed = CheckBoxToScalar(control as CheckBox);
                }
                else if (control is RadioButton)
                {
                    passed = RadioButtonToScalar(control as RadioButton);
                }
                else if (control is TrackBar)
                {
                    TrackBarToScalar(control as TrackBar);
                }
            }
            catch (Exception e)
            {
                NotifyNoDialog(NotificationNumber.ControlToDataFail, Properties.Resources.ControlToDataFail, control, e);
                passed = false;
            }
            return passed;
        }

        /// <summary>
        /// Initializes a control. This binds the control to its corresponding
        /// scalar and variable <see cref="Guid"/>s using the naming convention of the control.
        /// </summary>
        /// <param name="control">Control to initialize</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>Initialization error message.</returns>
        public string InitializeControl(Control control, string errorMessage)
        {
            try
            {
                // Names are matched in lower case. Descriptor letters such as 'u', 'v', 'd', 'n'
                // and radio-button digits are always compared against the lower-cased last
                // character.
                string name = control.Name.ToLower();
                errorMessage = AttachScalarToControl(name, control, errorMessage);
                // Only a control that AttachScalarToControl managed to bind (Tag is now a Guid)
                // and whose name follows the linked convention gets type-specific setup. Other
                // controls come back with only any naming errors appended to the message.
                if (ControlIsLinked(control.Name) && control.Tag is Guid)
                {
                    IVariableDisplay variable;
                    Scalar scalar = GetScalar((Guid)control.Tag, out variable);
                    if (scalar != null)
                    {
                        // Labels are filled once here for any descriptor, but they get no event
                        // hooks. Later refreshes come from DataToControl, which handles only 'e'
                        // and 'v' labels.
                        if (control is Label)
                        {
                            ScalarToLabel(control as Label, scalar, variable, name[name.Length - 1]);
                        }
                        else if (control is RadioButton)
                        {
                            errorMessage = InitializeRadioButton(control as RadioButton, scalar, variable, errorMessage);
                        }
                        else if (control is ComboBox)
                        {
                            // The items are filled and the current value is shown before
                            // InitializeItemsControl subscribes SelectedIndexChanged.
                            // UpdateControlEnable can only disable, so a control that is not
                            // editable ends up disabled.
                            InitializeItemsControl(control as ComboBox, scalar, variable, name[name.Length - 1]);
                            DataToControl(control);
                            UpdateControlEnable(control, scalar.Id);
                        } 
                        else if (control is CheckBox)
                        {
                            // The box is filled before CheckedChanged is hooked, so the initial
                            // fill is not written back. Later refreshes that flip Checked do raise
                            // the event and write the same value back through ControlToData.
                            DataToControl(control);
                            UpdateControlEnable(control, scalar.Id);
                            (control as CheckBox).CheckedChanged += CheckBoxCheckedChanged;
                        }
                        else if (control is ListControl)
                        {
                            // Ignore
                            char descriptor = name[name.Length - 1];
                            // ComboBox is itself a ListControl, so it must be tested before this
                            // branch. For other list controls, only the 'u' descriptor does
                            // anything: it sets the text to the units. A 'd' descriptor or any
                            // other letter leaves the control untouched.
                            if (descriptor == 'd' || descriptor == 'u')
                            {
                                if (descriptor != 'd')
                                {
                                    control.Text = MakeText(variable, descriptor);
                                }
                            }
                        }
                        else if ((control is TextBox) || (control is RichTextBox))
                        {
                            // Rich text boxes commit only on LostFocus. Plain text boxes also push
                            // non-numeric text on every change, and they record key presses so the
                            // idle tick can skip and time out an edit that is still in progress.
                            DataToControl(control);
                            UpdateControlEnable(control, scalar.Id);
                            control.LostFocus += ControlLostFocus;
                            if (!(control is RichTextBox))
                            {
                                control.TextChanged += ControlTextChanged;
                                control.KeyPress += ControlKeyPress;
                                control.MouseHover += control_MouseHover;
                            }
                            // This sets an initial range text. ControlToolTipOpening refreshes it
                            // on each popup, and GetToolTip returns null for non-numeric or
                            // unranged scalars.
                            ToolTip.SetToolTip(control, GetToolTip(control));
                        }
                        else if (control is NumericUpDown)
                        {
                            // The value is shown before ValueChanged is hooked. After that, every
                            // change, from spinning or from a later refresh, goes through
                            // ControlToData, which writes the scalar.
                            DataToControl(control);
                            UpdateControlEnable(control, scalar.Id);
                            NumericUpDown upDown = control as NumericUpDown;
                            upDown.ValueChanged += UpDownValueChanged;
                            ToolTip.SetToolTip(control, GetToolTip(control));
                        }
                        else if (control is ControlViewButton)
                        {
                            // ControlViewButton is tested before the general Button branch. Its
                            // init fills the texts and builds a context menu of alternative units.
                            errorMessage = InitializeViewButton(control as ControlViewButton, scalar, variable, errorMessage);
                        }
                        else if (control is Button)
                        {
                            errorMessage = InitializePushButton(control as Button, variable, errorMessage);
                        }
                        else if (control is ProgressBar)
                        {
                            // The progress bar is reset to 0..0 with its maximum taken from the
                            // scalar, and only then filled through DataToControl. Filling first
                            // would fail the range test against the old limits.
                            errorMessage = InitializeProgressBar(control as ProgressBar, scalar, errorMessage);
                            DataToControl(control);
                        }
                        else if (control is TrackBar)
                        {
                            errorMessage = InitializeTrackBar(control as TrackBar, scalar, variable, errorMessage);
                        }
                        else if (control is CalroVex.Misc.CustomControls.RangerControl)
                        {
                            ScalarToRangerControl(control as CalroVex.Misc.CustomControls.RangerControl);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                NotifyNoDialog(NotificationNumber.InitializeControlFail, Properties.Resources.InitializeControlFail, control, e);
                // Any failure adds a user-facing line naming the control, or the Unknown resource
                // text if control is null, and initialization of the remaining controls goes on.
                errorMessage = AppendErrorMessage(string.Format(Properties.Resources.InitializeControlFailUser,
                    control != null ? control.Name : Properties.Resources.WinFormScalarFormControlHelper_InitializeControl_Unknown), errorMessage);
            }
            return errorMessage;
        }

        void control_MouseHover(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Updates the control with the data from the Scalars for the control without reinitialization.
        /// </summary>
        /// <param name="control">Control to update</param>
        public void UpdateControl(Control control)
        {
            // Refreshes a control only when its name follows the linked convention and it has a
            // Tag. Controls that initialization unlinked by nulling Tag, such as radio buttons
            // that failed their checks, are skipped.
            try
            {
                // ".Tag" is the Scalar's GUID
                if (ControlIsLinked(control.Name) && control.Tag != null)
                {
                    DataToControl(control);
                }
            }
            catch (Exception e)
            {
                NotifyNoDialog(NotificationNumber.UpdateControlFail, Properties.Resources.UpdateControlFail, control, e);
            }
        }

        /// <summary>
        /// Refreshes the control only if its bound scalar's Id is in scalarIds. For example, with
        /// ids {A, B}, a control bound to B is refreshed and one bound to C is not. The linear scan
        /// stops at the first match.
        /// </summary>
        public void UpdateControl(Control control, List<Guid> scalarIds)
        {
            try
            {
                // ".Tag" is the Scalar's GUID
                if (ControlIsLinked(control.Name) && control.Tag != null)
                {
                    Scalar scalar = GetScalar((Guid) control.Tag);
                    if (scalar != null)
                    {
                        foreach (Guid scalarId in scalarIds)
                        {
                            if (scalar.Id == scalarId)
                            {
                                // Only update scalars with matching Guids for cost/efficiency
                                DataToControl(control);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                NotifyNoDialog(NotificationNumber.UpdateControlFail, Properties.Resources.UpdateControlFail, control, e);
            }
        }

        /// <summary>
        /// Returns null unless the control is a TextBox or NumericUpDown bound to a numeric scalar
        /// that has a range, and Limits is set. In that case the text comes from
        /// LimitsPool.MakeRangeString. Failures are logged and also yield null.
        /// </summary>
        public string GetToolTip(Control control)
        {
            string toolTip = null;

            try
            {
                if ((control is TextBox) || (control is NumericUpDown))
                {
                    IVariableDisplay variable;
                    Scalar scalar = GetScalar((Guid)control.Tag, out variable);
                    if (scalar != null && scalar.IsNumeric)
                    {
                        if (scalar.HasRange && Limits != null)
                        {
                            toolTip = LimitsPool.MakeRangeString(scalar, variable, Preferences, Limits);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                NotifyNoDialog(NotificationNumber.GetToolTipFail, Properties.Resources.GetToolTipFail, control, e);
            }

            return toolTip;
        }

        /// <summary>
        /// Initializes all the controls on a form. This binds the control to its
        /// corresponding scalar and variable <see cref="Guid"/>s using the naming convention
        /// of the control.
        /// </summary>
        /// <param name="formToInitialize">Form to initialize</param>
        /// <returns>Initialization error message.</returns>
        public string InitializeForm(Panel formToInitialize)
        {
            // Records the panel as Form before walking it. That is what lets the idle refresh and
            // OnLimitsChanged reach these controls later. Messages start empty.
            string fullErrorMessage = string.Empty;
            Form = formToInitialize;
            return InitializeForm(formToInitialize, fullErrorMessage);
        }

        /// <summary>
        /// Initializes all the controls on a form. This binds the control to its
        /// corresponding scalar and variable <see cref="Guid"/>s using the naming convention
        /// of the control.
        /// </summary>
        /// <param name="formToInitialize">Form to initialize</param>
        /// <param name="fullErrorMessage">Errors so far</param>
        /// <returns>Initialization error message.</returns>
        public string InitializeForm(Panel formToInitialize, string fullErrorMessage)
        {
            // Returns an empty string when the panel is null. Otherwise it returns whatever
            // InitializeControls accumulated on top of fullErrorMessage.
            string errorMessage = string.Empty;

            // If form is not null, proceed
            if (formToInitialize != null)
            {
                errorMessage = InitializeControls(formToInitialize.Controls, fullErrorMessage);
            }

            return errorMessage;
        }

        /// <summary>
        /// Initializes the controls.
        /// </summary>
        /// <param name="controls">All the controls</param>
        /// <param name="fullErrorMessage">The full error message.</param>
        /// <returns>Initialization errors</returns>
        public string InitializeControls(Control.ControlCollection controls, string fullErrorMessage)
        {
            // Read once per collection. If Shift is held when the walk reaches this collection,
            // each named control gets its own tool tip showing its Name.
            bool showToolTips = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;

            if (controls != null)
            {
                foreach (Control control in controls)
                {
                    if (showToolTips && !String.IsNullOrEmpty(control.Name))
                    {
                        ToolTip toolTip = new ToolTip();
                        toolTip.SetToolTip(control, control.Name);
                    }
                    
                    // Containers are walked before being initialized themselves. Panels,
                    // UserControls and GroupBoxes recurse into their children, and a ComboBox's
                    // items are initialized when they are Panels or Controls.
                    if (control is Panel)
                    {
                        fullErrorMessage = InitializeForm(control as Panel, fullErrorMessage);
                    }
                    else if (control is ComboBox)
                    {
                        ComboBox typedControl = control as ComboBox;
                        foreach (var comboBoxItem in typedControl.Items)
                        {
                            if (comboBoxItem is Panel)
                            {
                                fullErrorMessage = InitializeForm(comboBoxItem as Panel, fullErrorMessage);
                            }
                            else if (comboBoxItem is Control)
                            {
                                fullErrorMessage = InitializeControl(comboBoxItem as Control, fullErrorMessage);
                            }
                        }
                    }
                    else if (control is UserControl)
                    {
                        UserControl typedControl = control as UserControl;
                        fullErrorMessage = InitializeControls(typedControl.Controls, fullErrorMessage);
                    }
                    else if (control is GroupBox)
                    {
                        GroupBox typedControl = control as GroupBox;
                        fullErrorMessage = InitializeControls(typedControl.Controls, fullErrorMessage);
                    }

                    // Every control, including the containers walked above, also goes through
                    // InitializeControl. A container whose name follows the linking convention is
                    // therefore bound too.
                    fullErrorMessage = InitializeControl(control, fullErrorMessage);
                }
            }
            else
            {
                // A null collection replaces the whole message with a "no forms found" text, and
                // anything accumulated before is dropped.
                fullErrorMessage = Properties.Resources.WinFormScalarFormControlHelper_InitializeControls_No_forms_found_on_panel;
            }

            return fullErrorMessage;
        }

        /// <summary>
        /// Sends the data from the scalar collection to the control. It searches the control collection for panels and
        /// recursively checks if any of the controls are panels.
        /// </summary>
        /// <remarks>
        /// The form helper attaches the control to a scalar by the naming convention or 
        /// attached to a <see cref="Guid"/> using the <see cref="ScalarManager2.Register"/> method.
        /// There also must be a scalar and variable for the scalar value and variable naming convention
        /// or <see cref="Guid"/> so it can be mapped the scalar value and variable control.
        /// </remarks>
        /// <param name="formToUpdate"></param>
        public void UpdateForm(Panel formToUpdate)
        {
            // Refreshes every linked control under the panel. It walks only nested Panels, not
            // GroupBoxes; the scalar-id overload goes through UpdateControls, which does enter
            // GroupBoxes.
            if (formToUpdate != null)
            {
                foreach (Control element in formToUpdate.Controls)
                {
                    if (element is Panel)
                    {
                        UpdateForm(element as Panel);
                    }

                    UpdateControl(element);
                }
            }
        }

        /// <summary>
        /// Id-filtered refresh, used by OnIdleTick with the queued ids. Controls bound to other
        /// scalars are not touched.
        /// </summary>
        public void UpdateForm(Panel formToUpdate, List<Guid> scalarIds)
        {
            if (formToUpdate != null)
            {
                UpdateControls(formToUpdate.Controls, scalarIds);
            }
        }

        /// <summary>
        /// Updates the enable of all the form's elements' enabled property.
        /// </summary>
        /// <param name="formToUpdate">The form.</param>
        public void UpdateFormEnable(Panel formToUpdate)
        {
            // Applies UpdateControlEnable to every linked control under the panel, recursing only
            // into nested Panels. Because that method only ever disables, this pass never
            // re-enables a control.
            if (formToUpdate != null && formToUpdate.Controls != null)
            {
                foreach (Control element in formToUpdate.Controls)
                {
                    if (element is Panel)
                    {
                        UpdateFormEnable(element as Panel);
                    }

                    UpdateControlEnableIfLinked(element);
                }
            }
        }

        /// <summary>
        /// Validates the form. This assigns the Scalar values from the GUI controls.
        /// </summary>
        /// <param name="formToUpdate">The form to validate.</param>
        public void ValidateForm(Panel formToUpdate)
        {
            // Pushes every linked control's current value into its scalar, recursing into nested
            // Panels. OnLimitsChanged uses it to re-apply values under new limits.
            if (formToUpdate != null)
            {
                foreach (Control element in formToUpdate.Controls)
                {
                    if (element is Panel)
                    {
                        ValidateForm(element as Panel);
                    }

                    ValidateControl(element);
                }
            }
        }

        /// <summary>
        /// Like ValidateForm, but it writes back only controls whose scalar Id is in scalarIds, and
        /// it also descends into GroupBoxes.
        /// </summary>
        public void ValidateForm(Panel formToUpdate, List<Guid> scalarIds)
        {
            if (formToUpdate != null)
            {
                ValidateControls(formToUpdate.Controls, scalarIds);
            }
        }

        /// <summary>
        /// Validates the enable form. This updates any links/controls for F keys.
        /// </summary>
        /// <param name="formToUpdate">The form to update</param>
        public void ValidateFormEnable(Panel formToUpdate)
        {
            // Walks the same way as ValidateForm and calls ValidateControl for each element, so it
            // also writes control values into their scalars.
            if (formToUpdate != null && formToUpdate.Controls != null)
            {
                foreach (Control element in formToUpdate.Controls)
                {
                    if (element is Panel)
                    {
                        ValidateFormEnable(element as Panel);
                    }

                    ValidateControl(element);
                }
            }
        }

        /// <summary>
        /// Keep from reinitializing the timed data when the form is momentarily deactivated.
        /// </summary>
        public void ClearActiveControl()
        {
            // After this, OnIdleTick refreshes the control that was being typed in and does not
            // commit it on timeout.
            ActiveControl = null;
        }

        #endregion

        #region Scalar pool event handling

        /// <summary>
        /// May be called on any thread, so it only queues ids under _key. All control work waits
        /// for OnIdleTick on the UI thread, and a burst of changes to one scalar yields a single
        /// refresh.
        /// </summary>
        protected override void scalar_Changed(object sender, MultipleEventArgs e)
        {
            try
            {
                // Need to be thread safe
                lock (_key)
                {
                    for (int index = 0; index < e.Count; index++)
                    {
                        Guid scalarId = ScalarEventHelper.GetScalarIdFromEventArgs(e[index]);

                        // Account for a blank Id for WinFormsControlsInError
                        if (scalarId == Guid.Empty)
                        {
                            // When the helper returns no id, the event may be an array-shrink
                            // notice that carries its id in ScalarId. Any other event with no id
                            // is dropped.
                            ScalarArrayDiminishedEventArgs arrayDiminishedArgs = e[index] as ScalarArrayDiminishedEventArgs;
                            if (arrayDiminishedArgs != null)
                            {
                                scalarId = arrayDiminishedArgs.ScalarId;
                            }
                        }

                        // Just in case WinFormsControlsInError is later modified to not clear properly
                        if (scalarId != Guid.Empty)
                        {
                            if (!_updateList.Contains(scalarId))
                            {
                                _updateList.Add(scalarId);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MainAppNotify.NotifyNoDialog(NotificationLevel.NonFatalError, NotificationNumber.ScalarChangedFail, Properties.Resources.ScalarChangedFail, exc);
            }
        }

        /// <summary>
        /// An override change queues the id just like a value change does, so bound controls redraw
        /// with the new units or format on the next idle tick.
        /// </summary>
        protected override void OnScalarOverrideChanged(Guid scalarId)
        {
            // Need to be thread safe
            lock (_key)
            {
                if (!_updateList.Contains(scalarId))
                {
                    _updateList.Add(scalarId);
                }
            }
        }

        /// <summary>
        /// Unregisters OnIdleTick first, so no tick runs against a disposed helper. Then it
        /// detaches the error provider through the property setter and disposes the shared tool tip
        /// before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Remove the idle scheduler
                MainApp.App.IdleScheduler.RemoveClientForIdleProcessing(OnIdleTick);

                ErrorProvider = null;
                if (ToolTip != null)
                {
                    ToolTip.Dispose();
                    ToolTip = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// UpdateLimits returns true only when some track bar bound to a scalar whose RangeId
        /// changed had its limits reset.
        /// </summary>
        protected override void OnLimitsChanged(List<Guid> rangeIdsChanged)
        {
            base.OnLimitsChanged(rangeIdsChanged);

            if (!UpdateLimits(Form, rangeIdsChanged))
            {
                // So validation gets called.
                // UpdateForm calls update on the controls and since there are no changes
                // the UpdateLimits function wasn't getting called. New limits can change
                // the displayed value and its precision. This is the efficient way to take care
                // of that case.
                ValidateForm(Form);
            }
        }

        #endregion

        #region Create controls from scalars

        /// <summary>
        /// Sets the scalar value on a control button
        /// </summary>
        private void ScalarToControlButton(ControlViewButton viewButton, Scalar scalar, IVariableDisplay variable)
        {
            // Mirrors InitializeViewButton's text updates but leaves the units context menu alone.
            // It is used for refreshes, so a changed list of alternative units appears only after
            // re-initialization.
            if (viewButton.UnitsControl != null)
            {
                viewButton.UnitsControl.Text = MakeText(variable, 'u');
            }
            if (viewButton.PrimaryControl != null)
            {
                viewButton.PrimaryControl.Text = MakeValueText(scalar, variable);
            }
            // Copy ScalarEditor functionality for a value button
            if (viewButton.ButtonType == ControlViewButton.ControlViewButtonType.ValueButton)
            {
                viewButton.Text = MakeValueText(scalar, variable);
            }
        }

        /// <summary>
        /// Set the text value on a label control
        /// </summary>
        /// <param name="control">Control</param>
        /// <param name="scalar">Scalar</param>
        /// <param name="variable">Variable</param>
        private void ScalarToLabel(Label control, Scalar scalar, IVariableDisplay variable, char descriptor)
        {
            // 'd' labels and a null scalar leave the text unchanged. 'v' joins value and units
            // with a space, 'u' shows units only, and any other letter shows the value only. For
            // example, a value of "12.5" with units "mm" gives "12.5 mm" on a 'v' label, and just
            // "12.5" when units are empty.
            if (descriptor != 'd' && scalar != null)
            {
                if (descriptor == 'v')
                {
                    // Value & Units
                    string value = MakeValueText(scalar, variable);
                    string units = MakeText(variable, 'u');
                    if (!string.IsNullOrEmpty(units))
                    {
                        value = value + " " + units;
                    }

                    control.Text = value;
                }
                else
                {
                    control.Text = (descriptor == 'u') ? MakeText(variable, descriptor) : MakeValueText(scalar, variable);
                }

            }
        }

        /// <summary>
        /// Sets the data on the control.
        /// </summary>
        /// <param name="control">Control to set.</param>
        private void ScalarToRangerControl(Misc.CustomControls.RangerControl control)
        {
            // Passes the scalar's float value and its unit text to the control in one call.
            IVariableDisplay variable;
            Scalar scalar = GetScalar((Guid) control.Tag, out variable);
            control.SetCurrentValue(scalar.GetFloat(), MakeText(variable, 'u'));
        }

        #endregion

        #region Initialize Push buttons

        /// <summary>
        /// Attaches one of the public click handlers according to the bound variable's Id. Buttons
        /// bound to any other variable, or whose matching handler is still null, get no click
        /// handler.
        /// </summary>
        private string InitializePushButton(Button button, IVariableDisplay variable, string errorMessage)
        {
            if (variable.Id == ScalarIds.SamplePath)
            {
                if (FilePathButtonClick != null)
                {
                    button.Click += FilePathButtonClick;
                }
            }
            else if (variable.Id == ScalarIds.SamplePathClear)
            {
                if (FilePathClearButtonClick != null)
                {
                    button.Click += FilePathClearButtonClick;
                }
            }
            else if (variable.Id == ScalarIds.SampleTemplate)
            {
                if (TemplateButtonClick != null)
                {
                    button.Click += TemplateButtonClick;
                }
            }
            return errorMessage;
        }

        #endregion

        #region Initialize Control Buttons

        /// <summary>
        /// The button texts are written as in ScalarToControlButton. If any alternative units
        /// exist, the context menu is created or emptied and refilled with one item per unit. Each
        /// item's Tag carries the scalar Id and the unit for MenuItemClick. With no alternative
        /// units, any existing menu is kept as it is.
        /// </summary>
        private string InitializeViewButton(ControlViewButton viewButton, Scalar scalar, IVariableDisplay variable, string errorMessage)
        {
            if (viewButton.UnitsControl != null)
            {
                viewButton.UnitsControl.Text = MakeText(variable, 'u');
            }
            if (viewButton.PrimaryControl != null)
            {
                viewButton.PrimaryControl.Text = MakeValueText(scalar, variable);
            }

            // Copy ScalarEditor functionality for a value button
            if (viewButton.ButtonType == ControlViewButton.ControlViewButtonType.ValueButton)
            {
                viewButton.Text = MakeValueText(scalar, variable);
            }

            ReadOnlyCollection<AlternativeUnit> units = GetAvailableUnits(scalar);
            if (units.Count > 0)
            {
                ContextMenu contextMenu = viewButton.ContextMenu;

                if (contextMenu == null)
                {
                    contextMenu = new ContextMenu();
                    viewButton.ContextMenu = contextMenu;
                }
                else
                {
                    contextMenu.MenuItems.Clear();
                }

                foreach (AlternativeUnit unit in units)
                {
                    MenuItem menuItem = new MenuItem(unit.Units);
                    menuItem.Click += MenuItemClick;
                    menuItem.Tag = new AlternativeUnitForScalar(scalar.Id, unit);
                    contextMenu.MenuItems.Add(menuItem);
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Applies the unit chosen from a view button's menu as an override for that scalar.
        /// OnScalarOverrideChanged queues the id, so the controls redraw on a later idle tick.
        /// </summary>
        private void MenuItemClick(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                try
                {
                    AlternativeUnitForScalar selectedUnit = menuItem.Tag as AlternativeUnitForScalar;
                    if (selectedUnit != null)
                    {
                        // Use the default input style and precision
                        SetOverrideForScalar(selectedUnit.ScalarId, selectedUnit.Unit);
                    }
                }
                catch (Exception exc)
                {
                    MainAppNotify.NotifyNoDialog(NotificationLevel.NonFatalError, NotificationNumber.MenuItemClickFail, Properties.Resources.MenuItemClickFail, exc);
                }
            }
        }

        #endregion

        #region Initialize Progress Bars

        /// <summary>
        /// Initializes the progress bar.
        /// </summary>
        /// <param name="progressBar">Progress bar</param>
        /// <param name="scalar">Scalar</param>
        /// <param name="errorMessage">Errors</param>
        /// <returns>Updated error message string</returns>
        /// <remarks>
        /// The ProgressBar control treats any single number as a minimum, not as a maximum. To
        /// have this behave more like the other controls, if the scalar is not numeric or if
        /// a single value is provided, then treat as the maximum. There is no way to set the
        /// minimum if we don't allow the scalar to be a numeric or have a single value.
        /// </remarks>
        private static string InitializeProgressBar(ProgressBar progressBar, Scalar scalar, string errorMessage)
        {
            // Resets the bar to 0..0 with value 0 so that the old limits cannot block the new
            // maximum. Minimum stays 0 from here on.
            progressBar.Minimum = 0;
            progressBar.Maximum = 0;
            progressBar.Value = 0;

            // The maximum is read from the scalar's second entry, so the scalar is given at least
            // two entries. The maximum comes from that second entry, not from the first.
            if (scalar.Count < 2)
            {
                scalar.Count = 2;
            }

            UpdateProgressBarMaximum(progressBar, scalar);

            return errorMessage;
        }

        /// <summary>
        /// A non-positive maximum is ignored and the old one is kept. For example, GetInt(1)
        /// returning 100 sets Maximum to 100, and 0 leaves it as it is.
        /// </summary>
        private static void UpdateProgressBarMaximum(ProgressBar progressBar, Scalar scalar)
        {
            int max = scalar.GetInt(1);
            if (max > 0 && max != progressBar.Maximum)
            {
                progressBar.Maximum = max;
            }
        }

        /// <summary>
        /// The maximum is re-read only when the scalar has more than one entry. A value outside
        /// Minimum..Maximum is skipped. For example, with 0..100 a value of 40 is shown and 150
        /// leaves the bar where it was.
        /// </summary>
        private void ScalarToProgressBar(ProgressBar progressBar, Scalar scalar)
        {
            if (scalar != null)
            {
                int value = scalar.GetInt();
                if (scalar.Count > 1)
                {
                    UpdateProgressBarMaximum(progressBar, scalar);
                }

                if (value >= progressBar.Minimum && value <= progressBar.Maximum)
                {
                    progressBar.Value = value;
                }
            }
        }

        #endregion

        #region Initialize Track bars

        /// <summary>
        /// Initializes the track bar.
        /// </summary>
        /// <param name="trackBar">Track bar</param>
        /// <param name="scalar">Scalar</param>
        /// <param name="errorMessage">Errors</param>
        /// <returns>Updated error message string</returns>
        private string InitializeTrackBar(TrackBar trackBar, Scalar scalar, IVariableDisplay variable, string errorMessage)
        {
            // Limits are set and the current value shown before ValueChanged is hooked. After
            // that, every change, from dragging or from a refresh, is written back through
            // TrackBarToScalar.
            SetTrackBarLimits(trackBar, scalar, variable);
            ScalarToTrackBar(trackBar, scalar, variable);

            trackBar.ValueChanged += TrackBarValueChanged;

            return errorMessage;
        }

        private void SetTrackBarLimits(TrackBar trackBar, Scalar scalar, IVariableDisplay variable)
        {
            // The slider works in integer display units scaled by the precision multiplier. For
            // example, with fixed format at 2 decimals and a display range of 0..5.5, the
            // multiplier is 100. That gives Minimum 0 and Maximum 550, LargeChange and
            // TickFrequency 55, and SmallChange max(5, 1) = 5.
            DoubleRange variableRange = LimitsPool.GetRange(scalar, variable, Preferences, Limits);

            // The units could be different for the values but the slider has to have one set of units

            double min = variable.ConvertToDisplay(variableRange.Min, Preferences, VariableOverridesToUse);
            double max = variable.ConvertToDisplay(variableRange.Max, Preferences, VariableOverridesToUse);

            double trackBarMultiplier = GetTrackBarMultiplier(variable);

            trackBar.Minimum = (int)Math.Floor(min * trackBarMultiplier);
            trackBar.Maximum = (int)Math.Ceiling(max * trackBarMultiplier);

            // A span under 10 gives a LargeChange of 0. The SmallChange below is held to at least
            // 1 so keyboard steps always move the slider.
            trackBar.LargeChange = (int)Math.Floor((trackBar.Maximum - trackBar.Minimum) / 10.0);

            // Minimum value is 1
            int slideDelta = Math.Max((int)Math.Floor((trackBar.Maximum - trackBar.Minimum) / 100.0), 1);
            trackBar.SmallChange = slideDelta;
            trackBar.TickFrequency = trackBar.LargeChange;
        }

        // Convert the number to some accuracy based off the precison of the edit control
        private double GetTrackBarMultiplier(IVariableDisplay variable)
        {
            // The multiplier is 10 raised to the precision only for Fixed output style, so that
            // each slider step is one displayed digit. For example, precision 3 gives 1000. Other
            // styles, or a variable without settings, use 1, meaning one unit per step.
            double multiplier = 1;
            IVariableSettings settings = variable as IVariableSettings;
            if (settings != null)
            {
                DoubleFormatter.DoubleFormat style = settings.GetOutputStyle(Preferences, VariableOverridesToUse);
                if (style == DoubleFormatter.DoubleFormat.Fixed)
                {
                    int precision = settings.GetPrecision(Preferences, VariableOverridesToUse);
                    multiplier = Math.Pow(10, precision);
                }
            }
            return multiplier;
        }

        /// <summary>
        /// Updates the limits track bar.
        /// </summary>
        /// <param name="trackBar">Track bar</param>
        /// <param name="scalar">Scalar</param>
        /// <param name="variable">Variable</param>
        private void UpdateLimitsTrackBar(TrackBar trackBar, Scalar scalar, IVariableDisplay variable)
        {
            // The old value is kept, the limits are recomputed, and the value is pulled back
            // inside only if it now falls outside. For example, a value of 600 with a new maximum
            // of 550 becomes 550. Assigning Value raises ValueChanged, which writes that clipped
            // value back to the scalar.
            int currentControlValue = trackBar.Value;
            SetTrackBarLimits(trackBar, scalar, variable);

            bool needToUpdateControl = false;
            if (currentControlValue < trackBar.Minimum)
            {
                currentControlValue = trackBar.Minimum;
                needToUpdateControl = true;
            }
            else if (currentControlValue > trackBar.Maximum)
            {
                currentControlValue = trackBar.Maximum;
                needToUpdateControl = true;
            }

            if (needToUpdateControl)
            {
                trackBar.Value = currentControlValue;
            }
        }

        /// <summary>
        /// Transmit the value of the track bar to its associated scalar.
        /// </summary>
        /// <param name="sender">TrackBar</param>
        /// <param name="e">Not used</param>
        private void TrackBarValueChanged(object sender, EventArgs e)
        {
            try
            {
                // A sender that is not a TrackBar is ignored, and failures are logged with the
                // control's name without rethrowing.
                TrackBar control = sender as TrackBar;
                if (control != null)
                {
                    TrackBarToScalar(control);
                }
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.SliderValueChangedFail, Properties.Resources.SliderValueChangedFail, sender, exc);
            }
        }

        /// <summary>
        /// Sets the track bar's scalar.
        /// </summary>
        /// <param name="trackBar">TrackBar object to set</param>
        /// <param name="scalar">Scalar to pull data from</param>
        /// <param name="variable">Variable to scale data by</param>
        private void ScalarToTrackBar(TrackBar trackBar, Scalar scalar, IVariableDisplay variable)
        {
            if (scalar != null)
            {
                // Converts to display units, scales by the multiplier, clamps into the slider
                // range, then rounds. For example, 1.234 in display units with multiplier 100
                // gives 123.4, which rounds to 123. A value of 7 with Maximum 550 becomes 700, is
                // traced, and clamps to 550.
                double value = variable.ConvertToDisplay(scalar.GetNumericValue(), Preferences, VariableOverridesToUse);

                // Convert this number to accuracy based off the precison of the edit control
                double trackBarMultiplier = GetTrackBarMultiplier(variable);
                value = value * trackBarMultiplier;

                DoubleRange trackBarLimit = new DoubleRange(trackBar.Minimum, trackBar.Maximum);

                if (!trackBarLimit.InRange(value))
                {
                    System.Diagnostics.Trace.WriteLine(
                        "Value out of range for track bar " + value + " range " + trackBarLimit + " (" + trackBar.Name + ")");
                    value = trackBarLimit.LimitValue(value);
                }

                trackBar.Value = (int) Math.Round(value);
            }
        }

        /// <summary>
        /// Sets the track bar's control.
        /// </summary>
        /// <param name="control">TrackBar object to set</param>
        private void TrackBarToScalar(TrackBar control)
        {
            IVariableDisplay variable;
            Scalar scalar = GetScalar((Guid)control.Tag, out variable);

            if (scalar != null)
            {
                if (scalar.IsNumeric)
                {
                    // Undoes ScalarToTrackBar: divide by the multiplier, convert from display
                    // units, clip to the variable's range, and store. For example, Value 123 with
                    // multiplier 100 gives 1.23 display units. Non-numeric scalars are not
                    // written.
                    double value = control.Value / GetTrackBarMultiplier(variable);

                    value = variable.ConvertFromDisplay(value, Preferences, VariableOverridesToUse);

                    // Clip in range of scalar and variable
                    DoubleRange limits = LimitsPool.GetRange(scalar, variable, Preferences, Limits);
                    value = limits.LimitValue(value);

                    scalar.SetNumericValue(value);

                    // Text boxes on the same panel show the scalar too, so they are redrawn at
                    // once to follow the slider instead of waiting for the idle tick.
                    UpdateAssociatedControls(control, scalar);
                }
            }
        }

        /// <summary>
        /// Find the track bar's parent panel, then recursivly shows the associated controls.
        /// This will work for any control but we only need this for track bars
        /// </summary>
        /// <param name="control">Track bar</param>
        /// <param name="trackBarScalar">Associated scalar</param>
        private void UpdateAssociatedControls(TrackBar control, Scalar trackBarScalar)
        {
            // Searches only from the slider's direct parent, and only when that parent is a Panel.
            // Text boxes in other containers pick up the change on the next idle refresh.
            Panel panel = control.Parent as Panel;
            if (panel != null)
            {
                UpdateAssociatedControls(panel, trackBarScalar);
            }
        }

        /// <summary>
        /// Recursivly goes through the panel's controls showing the controls associated
        /// this the track ba scalar.
        /// </summary>
        /// <param name="panel">Panel</param>
        /// <param name="trackBarScalar">Associated scalar</param>
        private void UpdateAssociatedControls(Panel panel, Scalar trackBarScalar)
        {
            // Recurses into nested Panels only. A text box bound to the same scalar Id as the
            // slider is redrawn, and other text boxes are skipped.
            foreach (Control control in panel.Controls)
            {
                // Recurse any panels
                if (control is Panel)
                {
                    UpdateAssociatedControls(control as Panel, trackBarScalar);
                }
                else
                {
                    TextBox textBox = control as TextBox;
                    if (textBox != null && textBox.Tag != null)
                    {
                        ScalarVariableWrapper controlScalarAndVariable = GetScalarAndVariable((Guid) control.Tag);
                        if (controlScalarAndVariable.Scalar.Id == trackBarScalar.Id)
                        {
                            // Update the text box display using the ultimate source
                            ScalarToTextBox(textBox, controlScalarAndVariable);
                        }
                    }
                }
            }
        }

        #endregion

        #region Initialize Radio Buttons

        private string InitializeRadioButton(RadioButton control, Scalar scalar, IVariableDisplay variable, string errorMessage)
        {
            // The button's digit must parse and must not exceed the variable's MaxRange, truncated
            // to an int, and the scalar must be numeric. For example, with MaxRange 2.0, buttons
            // ending in 0 to 2 are wired and one ending in 3 is rejected.
            int index = GetRadioButtonIndex(control);
            if (index >= 0)
            {
                if (scalar.IsNumeric)
                {
                    if (index <= (int)variable.MaxRange)
                    {
                        ScalarToRadioButton(control, scalar, index);
                        control.CheckedChanged += radioButton_Checked;
                        UpdateControlEnable(control, scalar.Id);
                    }
                    else
                    {
                        errorMessage = AppendErrorMessage(string.Format(Properties.Resources.ControlIndexOutOfRangeMessage, control.Name), errorMessage);
                        // Nulling Tag unlinks the button, so the update, validate and enable walks
                        // skip it from now on.
                        control.Tag = null;
                    }
                }
                else
                {
                    errorMessage = AppendErrorMessage(string.Format(Properties.Resources.ControlMustBeNumericMessage, control.Name), errorMessage);
                    control.Tag = null;
                }
            }
            else
            {
                errorMessage = AppendErrorMessage(string.Format(Properties.Resources.ControlInvalidIndexForRadioButtonMessage, control.Name), errorMessage);
                control.Tag = null;
            }
            return errorMessage;
        }

        /// <summary>
        /// Only the last character is read, so indexes run 0 to 9. For example, "…mode3" gives 3,
        /// and a name ending in a letter gives -1, which callers treat as invalid.
        /// </summary>
        private static int GetRadioButtonIndex(RadioButton control)
        {
            // Assumption: 1 digit in naming convention
            string radioButtonIndex = control.Name.Substring(control.Name.Length-1);
            int index;
            if (int.TryParse(radioButtonIndex, out index))
            {
                return index;
            }
            return -1;
        }

        /// <summary>
        /// Sets or otherwise navigates the radio buttons on a panel from data set in the 
        /// <see cref="CScalarFormControlHelper.ScalarPool"/>.
        /// </summary>
        /// <param name="control">The control to set.</param>
        private void ScalarToRadioButton(RadioButton control)
        {
            // Used by DataToControl. Buttons that initialization unlinked are skipped because
            // their Tag is null.
            if (ControlIsLinked(control.Name) && control.Tag != null)
            {
                IVariableDisplay variable;
                Scalar scalar = GetScalar((Guid)control.Tag, out variable);
                int index = GetRadioButtonIndex(control);

                if (index >= 0)
                {
                    ScalarToRadioButton(control, scalar, index);
                }
            }
        }

        private void ScalarToRadioButton(RadioButton control, Scalar scalar, int index)
        {
            if (scalar != null)
            {
                // Checks the button whose digit equals the scalar's integer value and unchecks the
                // others in the group. For example, value 1 checks "…1" and clears "…0" and "…2".
                int value = scalar.GetInt();
                control.Checked = (value == index);
            }
        }
        private bool RadioButtonToScalar(RadioButton control)
        {
            // Only the button that became checked writes its digit into the scalar. The button
            // being unchecked in the same click also raises CheckedChanged, and it writes nothing.
            if (control.Checked)
            {
                // The UI representation of the data will lag in the creation of the scalars and variable so
                // we need to account for this
                IVariableDisplay variable;
                Scalar scalar = GetScalar((Guid)control.Tag, out variable);
                int index = GetRadioButtonIndex(control);

                if (scalar != null && scalar.IsNumeric && index >= 0)
                {
                    if (control.Checked)
                    {
                        scalar.SetValue(index);
                    }
                }
            }

            // This is here to make sure we always return True, even if this control
            // is called from a function that is intended to modify other controls.
            // For example, see "radioButton_Checked()"
            return true;
        }

        private void radioButton_Checked(object sender, EventArgs e)
        {
            try
            {
                // Each button in a group raises this as it changes state. RadioButtonToScalar
                // ignores the unchecked one, so only the newly chosen index is stored.
                RadioButtonToScalar(sender as RadioButton);
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.RadioButtonCheckedFail, Properties.Resources.RadioButtonCheckedFail, sender, exc);
            }
        }

        #endregion

        #region Combo Boxes

        private void InitializeItemsControl(ComboBox control, Scalar scalar, IVariableDisplay variable, char descriptor)
        {
            // Item texts come from ScalarFormList, and the 'n' descriptor changes the last
            // argument it is built with. The list replaces any designer items only when it has
            // entries.
            ScalarFormList list = new ScalarFormList(variable, VariablesHandler, Preferences, null, (descriptor != 'n'));
            if (list.Count > 0)
            {
                if (control.Items != null)
                {
                    control.Items.Clear();
                }

                foreach (string item in list)
                {
                    control.Items.Add(item);
                }

                if (control.Items.Count > 0)
                {
                    // The handler is hooked after the initial selection is made, so filling the
                    // box does not write the index back to the scalar.
                    control.SelectedIndex = scalar.GetInt();
                }
            }
            control.SelectedIndexChanged += selector_SelectionChanged;
        }

        private void selector_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Stores the zero-based selected index as the scalar's value. A null scalar is
                // skipped, and a cleared selection passes -1 through.
                ComboBox senderBox = sender as ComboBox;

                IVariableDisplay variable;
                Scalar scalar = GetScalar((Guid)senderBox.Tag, out variable);

                if (scalar != null)
                {
                    scalar.SetValue(senderBox.SelectedIndex);
                }
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.SelectorSelectionChangedFail, Properties.Resources.SelectorSelectionChangedFail, sender, exc);
            }
        }

        #endregion

        #region Text Boxes

        private void ScalarToTextBox(TextBox control, ScalarVariableWrapper scalarAndVariable)
        {
            // Text box conversion and validation live in WinformsTextBoxScalarHelper. A new
            // instance is made for each call and is given this helper.
            new WinformsTextBoxScalarHelper(control, this).ScalarToTextBox(scalarAndVariable);
        }

        private bool TextBoxToScalar(TextBox control)
        {
            return new WinformsTextBoxScalarHelper(control, this).TextBoxToScalar();
        }

        private void CheckValueInRange(Control control, ScalarVariableWrapper scalarAndVariable, double value, out double limitedValue)
        {
            // Thin pass-through so up-down code can use the same range check as text boxes.
            WinformsTextBoxScalarHelper.CheckValueInRange(control, scalarAndVariable, value, this, out limitedValue);
        }

        #endregion

        #region NumericUpDowns

        private void ScalarToNumericUpDown(NumericUpDown control, ScalarVariableWrapper scalarAndVariable)
        {
            if (scalarAndVariable != null)
            {
                if (scalarAndVariable.IsNumeric)
                {
                    // The value is clamped to the control's Minimum..Maximum before it is
                    // assigned, because NumericUpDown rejects values outside that range. For
                    // example, with 0..100 a shown value of 120 becomes 100.
                    double shownValue = scalarAndVariable.ConvertToDisplay(scalarAndVariable.GetNumericValue());
                    control.Value = (decimal)Math.Max((double)control.Minimum, Math.Min((double)control.Maximum, shownValue));
                }
                // After Value is set, Text is replaced with the formatted scalar text. The raw
                // value then goes through the shared range check, and its limitedValue output is
                // not used here.
                control.Text = scalarAndVariable.MakeValueText();
                if (scalarAndVariable.IsNumeric)
                {
                    double scalarValue = scalarAndVariable.GetNumericValue();
                    double limitedValue;
                    CheckValueInRange(control, scalarAndVariable, scalarValue, out limitedValue);
                }
            }
        }

        private bool NumericUpDownToScalar(NumericUpDown control)
        {
            ScalarVariableWrapper scalarAndVariable = GetScalarAndVariable((Guid) control.Tag);
            if (scalarAndVariable != null)
            {
                if (scalarAndVariable.Scalar.IsNumeric)
                {
                    // The decimal is truncated toward zero before it is stored. For example, 4.7
                    // is stored as 4 and -2.5 as -2.
                    int value = (int) control.Value;
                    scalarAndVariable.Scalar.SetNumericValue(value);

                    double limitedValue;
                    CheckValueInRange(control, scalarAndVariable, value, out limitedValue);

                    // The truncated value is stored first. If the range check returns a number
                    // rather than NaN, that limited value replaces it.
                    if (!Double.IsNaN(limitedValue))
                    {
                        scalarAndVariable.Scalar.SetValue(limitedValue);
                    }
                }
                else
                {
                    // Non-numeric scalars take the control's text as it stands.
                    scalarAndVariable.Scalar.SetValue(control.Text);
                }
            }
            return true;
        }

        #endregion

        #region Rich text boxes

        private void ScalarToRichTextBox(RichTextBox control, Scalar scalar)
        {
            // While RichTextBoxToScalar is running, the box is left untouched. Numeric scalars
            // always show as empty text here.
            if (!_isValidating && scalar != null)
            {
                string value = string.Empty;
                if (!scalar.IsNumeric)
                {
                    value = scalar.GetString();
                }
                control.Text = value;
            }
        }

        private bool RichTextBoxToScalar(RichTextBox control)
        {
            // The flag is raised around the write so that a refresh reached during SetValue does
            // not clobber the box. It is lowered only on the normal path.
            _isValidating = true;

            Scalar scalar = GetScalar((Guid) control.Tag);

            // Get data from GUI
            // Don't update numeric entries in the rich text box
            if (!scalar.IsNumeric)
            {
                scalar.SetValue(control.Text);
            }

            _isValidating = false;

            return true;
        }

        #endregion

        #region Check Boxes

        private void ScalarToCheckBox(CheckBox control, Scalar scalar)
        {
            if (scalar != null)
            {
                // Checked follows the scalar's boolean value. A null scalar leaves the box
                // unchanged.
                control.Checked = scalar.GetBool();
            }
        }

        private bool CheckBoxToScalar(CheckBox control)
        {
            // Always returns true. The checked state is stored as a boolean.
            Scalar scalar = GetScalar((Guid) control.Tag);
            scalar.SetValue(control.Checked);
            return true;
        }
        #endregion

        #region Idle Handling

        private void OnIdleTick(object sender, EventArgs e)
        {
            try
            {
                // Runs on the idle scheduler. First it drains queued scalar ids and refreshes
                // their controls. Then, when enabled, it commits a text box the user has stopped
                // typing in.
                List<Guid> updateList = null;
                lock (_key)
                {
                    if (_updateList.Count > 0)
                    {
                        // Takes the pending list and leaves a new empty one under the lock. Pool
                        // events arriving during the refresh go into the new list.
                        updateList = _updateList;
                        _updateList = new List<Guid>();
                    }
                }

                if (updateList != null)
                {
                    // If something is being edited in the form, Don't update that particular control.
                    // The control must be updated before submitting a command.
                    Control activeControl = ActiveControl;
                    // The id of the control being typed in is dropped from this round, so the
                    // refresh does not overwrite the user's input. The control picks up the value
                    // later, once it is no longer active and the scalar is queued again.
                    if (activeControl != null)
                    {
                        if (activeControl.Tag != null)
                        {
                            Guid activeId = (Guid) activeControl.Tag;
                            if (activeId != Guid.Empty && updateList.Contains(activeId))
                            {
                                updateList.Remove(activeId);
                            }
                        }
                    }

                    // Refreshes only controls under Form whose scalar is in the drained list.
                    UpdateForm(_form, updateList);
                }

                if (HandleActiveControlTimeout)
                {
                    // Timeout for entering values in a text box control
                    Control timedOutControl = null;
                    lock (_key)
                    {
                        if (ActiveControl != null)
                        {
                            // A timeout is reached once more than TextEntryTimeoutTime seconds
                            // have passed since the last key press. For example, with a 2-second
                            // timeout, a key pressed 2.5 s ago times out. ActiveControl is cleared
                            // under the lock, so the same control is committed only once.
                            if ((DateTime.Now - TimeLastKeyPress).TotalSeconds > TextEntryTimeoutTime)
                            {
                                timedOutControl = ActiveControl;
                                ActiveControl = null;
                            }
                        }
                    }

                    if (timedOutControl != null)
                    {
                        TextBox textBox = timedOutControl as TextBox;
                        if (textBox != null)       
                        {
                            // The timed-out text is committed as if focus had been lost. The event
                            // is raised only when the text box conversion reports success.
                            if (TextBoxToScalar(textBox))
                            {
                                OnValueEnteredAfterTimeout((Guid)textBox.Tag);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MainAppNotify.NotifyNoDialog(NotificationLevel.NonFatalError, NotificationNumber.OnIdleTickFail, Properties.Resources.OnIdleTickFail, exc);
            }
        }

        #endregion

        #region Error constraints

        private void SetError(Control control, string tooltipMessage)
        {
            // Sets the provider's message and records the control by Name in ControlsInError.
            // Nothing is recorded when no provider is attached.
            if (_errorProvider != null)
            {
                _errorProvider.SetError(control, tooltipMessage);
                ControlsInError.AddControlInError(control.Name, control);
            }
        }

        private void ClearError(Control control)
        {
            if (_errorProvider != null)
            {
                // Clears the provider's message and drops the Name from ControlsInError.
                _errorProvider.SetError(control, null);
                ControlsInError.RemoveControlInError(control.Name);
            }
        }

        #endregion

        #region Handle controls

        private void ControlLostFocus(object sender, EventArgs e)
        {
            try
            {
                // ActiveControl is cleared before the commit, so the idle tick neither skips this
                // control's refresh nor commits it again on timeout.
                ActiveControl = null;
                ControlToData(sender as Control);
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.ControlLostFocusFail, Properties.Resources.ControlLostFocusFail, sender, exc);
            }
        }

        private void UpDownValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Every value change, including one caused by a refresh, is written back through
                // ControlToData.
                ControlToData(sender as Control);
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.UpDownValueChangedFail, Properties.Resources.UpDownValueChangedFail, sender, exc);
            }
        }

        private void ControlTextChanged(object sender, EventArgs e)
        {
            try
            {
                TextBox box = sender as TextBox;
                if (box != null)
                {
                    // Non-numeric scalars take the text on every keystroke. Numeric text boxes
                    // wait for LostFocus or the idle timeout, so half-typed numbers are never
                    // stored.
                    Scalar scalar = GetScalar((Guid)box.Tag);
                    if (!scalar.IsNumeric)
                    {
                        scalar.SetValue(box.Text);
                    }
                }
                else
                {
                    NumericUpDown upDown = sender as NumericUpDown;
                    if (upDown != null)
                    {
                        Scalar scalar = GetScalar((Guid) upDown.Tag);
                        if (!scalar.IsNumeric)
                        {
                            scalar.SetValue(upDown.Text);
                        }
                    }
                    else if (sender is RichTextBox)
                    {
                        RichTextBoxToScalar(sender as RichTextBox);
                    }
                }
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.ControlTextChangedFail, Properties.Resources.ControlTextChangedFail, sender, exc);
            }
        }

        private void ControlKeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Records which control is being edited and when. OnIdleTick uses both to hold off
                // refreshes and to detect the typing timeout.
                ActiveControl = sender as Control;
                TimeLastKeyPress = DateTime.Now;
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.ControlKeyPressFail, Properties.Resources.ControlKeyPressFail, sender, exc);
            }
        }

        private void CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Every change of Checked, including one made by a refresh, is written back
                // through ControlToData.
                ControlToData(sender as Control);
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.CheckBoxCheckedFail, Properties.Resources.CheckBoxCheckedFail, sender, exc);
            }
        }

        private void ControlToolTipOpening(object sender, PopupEventArgs e)
        {
            try
            {
                ToolTip toolTip = sender as ToolTip;
                if (toolTip != null)
                {
                    Control control = e.AssociatedControl;
                    if (control != null)
                    {
                        // Compares the fresh range text with the current tip, including null
                        // against non-null, and replaces the tip only when they differ. The
                        // ToolTip's Tag keeps the control whose tip was last changed.
                        string newToolTip = GetToolTip(control);
                        string oldToolTip = toolTip.GetToolTip(control);

                        // Allow nulls
                        if ((oldToolTip == null && newToolTip != null) ||
                            (newToolTip == null && oldToolTip != null) ||
                            (String.CompareOrdinal(newToolTip, oldToolTip) != 0))
                        {
                            // Save the control
                            toolTip.Tag = control;

                            // Change the tool tip, which will cause the popup window to grow bigger
                            toolTip.SetToolTip(control, newToolTip);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                NotifyNoDialog(NotificationNumber.ControlToolTipOpeningFail, Properties.Resources.ControlToolTipOpeningFail, sender, exc);
            }
        }

        #endregion

        #region Utility

        private string AttachScalarToControl(string name, Control control, string errorMessage)
        {
            bool attachedToScalar = false;
            // Two naming forms are handled: a prefix followed by a Guid, or a prefix followed by a
            // scalar name. In both, the final character is the descriptor and is cut off. A name
            // with neither prefix is left unbound and adds no error.
            if (name.StartsWith(GuidText))
            {
                // Strips the prefix and the trailing descriptor, then turns underscores into
                // hyphens so the text parses as a Guid. A malformed Guid leaves Guid.Empty, which
                // is reported as not found.
                string guidString = name.Substring(GuidText.Length, name.Length - GuidText.Length - 1).Replace('_', '-');
                Guid guid = Guid.Empty;
                try
                {
                    guid = new Guid(guidString);
                }
                catch (FormatException)
                {
                }

                if (guid != Guid.Empty)
                {
                    if (ScalarManager2.Instance.Contains(guid))
                    {
                        control.Tag = guid;
                        attachedToScalar = true;
                    }
                    else
                    {
                        errorMessage = AppendErrorMessage(string.Format(Properties.Resources.ControlScalarNotFoundMessage, control.Name), errorMessage);
                    }
                }
                else
                {
                    errorMessage = AppendErrorMessage(string.Format(Properties.Resources.ControlGuidNotFoundMessage, control.Name), errorMessage);
                }
            }
            else
            {
                if (name.StartsWith(LinkText))
                {
                    // Strips the prefix and the descriptor. The rest must be longer than one
                    // character; its underscores are removed and it is looked up by name. For
                    // example, a remainder of "abc_d" is looked up as "abcd".
                    string linkedName = name.Substring(LinkText.Length, name.Length - LinkText.Length - 1);
                    if (linkedName.Length > 1)    
                    {
                        linkedName = linkedName.Replace("_", string.Empty);
                        Guid guid = ScalarManager2.Instance.Lookup(linkedName);
                        if (guid != Guid.Empty)
                        {
                            control.Tag = guid;
                            attachedToScalar = true;
                        }
                        else
                        {
                            errorMessage = AppendErrorMessage(string.Format(Properties.Resources.ControlScalarNotFoundMessage, control.Name), errorMessage);
                        }
                    }
                    else
                    {
                        errorMessage = AppendErrorMessage(string.Format(Properties.Resources.ControlNameShortMessage, control.Name), errorMessage);
                    }
                }
            }

            if (attachedToScalar)
            {
                // Make sure it has a variable
                Scalar scalar = GetScalar((Guid) control.Tag);
                // A bound scalar without a variable is reported. List scalars with a variable are
                // given at least two entries.
                if (!CheckVariableDefined(scalar))
                {
                    errorMessage = AppendErrorMessage(string.Format(Properties.Resources.ControlNoVariableDefinedMessage, control.Name), errorMessage);
                }
                else
                {
                    if (scalar.IsList && scalar.Count < 2)
                    {
                        scalar.Count = 2;
                    }
                }
            }
            return errorMessage;
        }

        private void UpdateControlEnable(Control control, Guid guid)
        {
            // Returns early only by disabling. The control is disabled when the helper is disabled
            // or when ScalarsEditable says this scalar is not editable in ViewType. For example,
            // if IsEnabled is true but the scalar is not editable, the control is disabled. It
            // never sets Enabled back to true.
            bool enabled = IsEnabled;

            if (ScalarsEditable != null)
            {
                enabled = IsEnabled && ScalarsEditable.IsScalarEditable(guid, ViewType);
            }

            if (!enabled)
            {
                control.Enabled = false;
            }
        }

        private void UpdateControls(Control.ControlCollection controls, List<Guid> scalarIds)
        {
            // Does nothing until Form is set. It walks Panels through UpdateForm and GroupBoxes
            // directly, then refreshes each control only if its scalar is in scalarIds.
            if (_form != null)
            {
                foreach (Control control in controls)
                {
                    if (control is Panel)
                    {
                        UpdateForm(control as Panel, scalarIds);
                    }
                    else if (control is GroupBox)
                    {
                        GroupBox box = control as GroupBox;
                        UpdateControls(box.Controls, scalarIds);
                    }

                    UpdateControl(control, scalarIds);
                }
            }
        }

        private void UpdateControlEnableIfLinked(Control element)
        {
            if (element != null)
            {
                // Only update linked controls
                if (ControlIsLinked(element.Name) && element.Tag != null)
                {
                    Scalar scalar = GetScalar((System.Guid) element.Tag);
                    if (scalar != null)
                    {
                        UpdateControlEnable(element, scalar.Id);

                        // After a disable pass while the helper is disabled, a text box still
                        // flagged in ErrorHandler has its error cleared, so it does not keep
                        // showing a validation mark it cannot be edited to fix.
                        if (!IsEnabled && (element.Visible || !element.Enabled))
                        {
                            TextBox currentTextBox = element as TextBox;
                            if (currentTextBox != null)
                            {
                                if (ErrorHandler.IsControlInError(element.Name))
                                {
                                    ErrorHandler.ClearError(currentTextBox);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void OnValueEnteredAfterTimeout(Guid scalarId)
        {
            // The handler is copied to a local first, so it cannot become null between the check
            // and the call if it is unsubscribed meanwhile.
            EventHandler<ValueEnteredEventArgs> handler = ValueEnteredAfterTimeout;
            if (handler != null)
            {
                handler(this, new ValueEnteredEventArgs(scalarId));
            }
        }

        /// <summary>
        /// Updates as control value
        /// </summary>
        /// <param name="control"></param>
        public void ValidateControl(Control control)
        {
            // Get data from GUI
            if (ControlIsLinked(control.Name) && control.Tag != null)
            {
                // Writes the value from any linked, tagged control into its scalar. The return
                // value of ControlToData is dropped.
                ControlToData(control);
            }
        }

        private void ValidateControls(Control.ControlCollection controls, List<Guid> scalarIds)
        {
            // Does nothing until Form is set. It walks Panels through ValidateForm and GroupBoxes
            // directly.
            if (_form != null)
            {
                foreach (Control control in controls)
                {
                    if (control is Panel)
                    {
                        ValidateForm(control as Panel, scalarIds);
                    }
                    else if (control is GroupBox)
                    {
                        GroupBox box = control as GroupBox;
                        ValidateControls(box.Controls, scalarIds);
                    }

                    ValidateControl(control, scalarIds);
                }
            }
        }

        /// <summary>
        /// Updates a control with the data from the Scalars for the control without reinitialization.
        /// </summary>
        /// <param name="control">Control to update</param>
        /// <param name="scalarIds">Update only if the control control has one of these scalars</param>
        public void ValidateControl(Control control, List<Guid> scalarIds)
        {
            // ".Tag" is the Scalar's GUID
            if (ControlIsLinked(control.Name) && control.Tag != null)
            {
                // Writes back only when the control's scalar Id is one of scalarIds, and stops at
                // the first match.
                Scalar scalar = GetScalar((Guid) control.Tag);
                if (scalar != null)
                {
                    foreach (Guid scalarId in scalarIds)
                    {
                        if (scalar.Id == scalarId)
                        {
                            // Only update scalars with matching Guids for cost/efficiency
                            ControlToData(control);
                            break;
                        }
                    }
                }
            }
        }

        // Send a notification but without a dialog pops up
        private static void NotifyNoDialog(ushort notificationNumber, string errorMessage, object sender, Exception exception)
        {
            // The resource text is used as a format string and receives the control's Name, or the
            // Unknown text when the sender is not a Control. The result is logged as a non-fatal
            // error without a dialog.
            Control control = sender as Control;
            string name = control != null ? control.Name : Properties.Resources.WinFormScalarFormControlHelper_InitializeControl_Unknown;
            string message = string.Format(errorMessage, name);
            MainAppNotify.NotifyNoDialog(NotificationLevel.NonFatalError, notificationNumber, message, exception);
        }
        #endregion

        #region Limits

        public bool UpdateLimits(Panel formToUpdate, List<Guid> rangeIdsChanged)
        {
            // Returns true if any track bar at any depth had its limits reset. Nested Panels and
            // GroupBoxes are walked, and each container is also checked itself.
            bool anyUpdated = false;

            if (formToUpdate != null)
            {
                foreach (Control element in formToUpdate.Controls)
                {
                    if (element is Panel)
                    {
                        if (UpdateLimits(element as Panel, rangeIdsChanged))
                        {
                            anyUpdated = true;
                        }
                    }
                    else
                    {
                        GroupBox box = element as GroupBox;
                        if (box != null)
                        {
                            if (UpdateLimits(box.Controls, rangeIdsChanged))
                            {
                                anyUpdated = true;
                            }
                        }
                    }

                    if (UpdateLimits(element, rangeIdsChanged))
                    {
                        anyUpdated = true;
                    }
                }
            }

            return anyUpdated;
        }

        private bool UpdateLimits(Control.ControlCollection controls, List<Guid> rangeIdsChanged)
        {
            bool anyUpdated = false;

            // Unlike the panel overload, this one does nothing until Form is set.
            if (_form != null)
            {
                foreach (Control control in controls)
                {
                    if (control is Panel)
                    {
                        if (UpdateLimits(control as Panel, rangeIdsChanged))
                        {
                            anyUpdated = true;
                        }
                    }
                    else
                    {
                        GroupBox box = control as GroupBox;
                        if (box != null)
                        {
                            if (UpdateLimits(box.Controls, rangeIdsChanged))
                            {
                                anyUpdated = true;
                            }
                        }
                    }

                    if (UpdateLimits(control, rangeIdsChanged))
                    {
                        anyUpdated = true;
                    }
                }
            }
            return anyUpdated;
        }

        /// <summary>
        /// Updates a control with the data from the Scalars for the control without reinitialization.
        /// </summary>
        /// <param name="control">Control to update</param>
        /// <param name="rangeIdsChanged">Update only if the control control has one of these scalars</param>
        public bool UpdateLimits(Control control, List<Guid> rangeIdsChanged)
        {
            bool anyUpdated = false;

            // ".Tag" is the Scalar's GUID
            if (ControlIsLinked(control.Name) && control.Tag != null)
            {
                // Only track bars bound to numeric scalars whose RangeId is in rangeIdsChanged are
                // reset. Every other control reports no update.
                TrackBar trackBar = control as TrackBar;
                if (trackBar != null)
                {
                    IVariableDisplay variable;
                    Scalar scalar = GetScalar((Guid)control.Tag, out variable);
                    if (scalar != null && scalar.IsNumeric)
                    {
                        if (rangeIdsChanged.Contains(scalar.RangeId))
                        {
                            UpdateLimitsTrackBar(trackBar, scalar, variable);
                            anyUpdated = true;
                        }
                    }
                }
            }
            return anyUpdated;
        }

        #endregion

        #endregion

        #region Delegates

        /// <summary>
        /// Signature used to queue DataToControl onto the UI thread with BeginInvoke.
        /// </summary>
        private delegate void DataToControlDelegate(Control control);

        #endregion
    }
}
