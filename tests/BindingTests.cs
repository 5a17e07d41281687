/*
 * Checks how WinForms controls get bound to the scalars of a TestHost pool through control names
 * that carry a scalar's name or id. Each test builds a host, adds scalars with their variables
 * and, for ranged ones, limits, then places named controls on a panel or dialog and binds them.
 * After binding, the tests drive either the pool or the controls and check the other side. Changes
 * made in the pool reach controls only once messages are pumped, so those checks wait with
 * TestHost.PumpUntil. Every host is disposed when its test ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Misc.CustomControls;
using Xunit;

namespace CalroVex.CommonComponents.FormHelper.Tests
{
    public class BindingTests
    {
        /// <summary>
        /// Registers a variable with two decimals whose id comes from TestHost.IdOf of "var" plus
        /// the name; the returned variable is what AddScalar ties to a scalar.
        /// </summary>
        private static Variable Plain(string name, string units = "")
        {
            return TestHost.Register(new Variable(TestHost.IdOf("var" + name), name, units) { Precision = 2 });
        }

        /// <summary>
        /// Three switch texts give Mode the values 0 to 2, because MaxRange is SwitchTexts.Length -
        /// 1 = 2; the combo box, the radio buttons and the track bar without a range id all rely on
        /// this.
        /// </summary>
        private static Variable Modes()
        {
            return TestHost.Register(new Variable(TestHost.IdOf("varMode"), "Mode") { Precision = 0, SwitchTexts = new[] { "Off", "Low", "High" } });
        }

        /// <summary>
        /// Binding finds a control's scalar by reading its Name, so the name is set before the
        /// control joins the panel that gets bound.
        /// </summary>
        private static T Add<T>(Panel panel, T control, string name) where T : Control
        {
            control.Name = name;
            panel.Controls.Add(control);
            return control;
        }

        [Fact]
        public void InitializeFormFillsEachKindOfControlAndReportsBadNames()
        {
            using (var host = new TestHost())
            {
                // Length is the only ranged scalar in this test, and its 0 to 100 range bounds the
                // track bar.
                Scalar length = host.AddScalar("Length", ValueStorageType.Double, TestHost.LengthVariable(), "2.3", ranged: true);
                host.Limits.SetRange(length.RangeId, 0, 100);
                host.AddScalar("Flag", ValueStorageType.Bool, Plain("Flag"), "true");
                Scalar mode = host.AddScalar("Mode", ValueStorageType.Int, Modes(), "2");
                Scalar count = host.AddScalar("Count", ValueStorageType.Int, Plain("Count"), "7");
                // A list scalar: element 0 holds 30 and the next line sets element 1 to 60; the
                // progress bar takes its Value from the first and its Maximum from the second.
                Scalar progress = host.AddScalar("Progress", ValueStorageType.Int, Plain("Progress"), "30", isList: true);
                progress.SetValue(1, 60);
                host.AddScalar("Notes", ValueStorageType.String, Plain("Notes"), "hello");
                // Bare is added without a variable; the text box linked to it is one of the names
                // the binding reports.
                host.AddScalar("Bare", ValueStorageType.Double);

                var panel = new Panel();
                // A name can carry the scalar id instead of its name: "guid", then the id with its
                // dashes turned into underscores, then the suffix "e".
                var guidBox = Add(panel, new TextBox(), "guid" + length.Id.ToString().Replace('-', '_') + "e");
                // In "link_Length_e" the middle part is the scalar name and the suffix sets what
                // the control shows: e the value, u the units, v both, t a track bar over the
                // variable's range, and a number the value a radio button stands for.
                var box = Add(panel, new TextBox(), "link_Length_e");
                var value = Add(panel, new Label(), "link_Length_e");
                var units = Add(panel, new Label(), "link_Length_u");
                var both = Add(panel, new Label(), "link_Length_v");
                var check = Add(panel, new CheckBox(), "link_Flag_e");
                var combo = Add(panel, new ComboBox(), "link_Mode_e");
                // A radio button is checked only when the scalar equals its number: Mode is 2, so
                // radio2 is checked and radio1 is not.
                var radio1 = Add(panel, new RadioButton(), "link_Mode_1");
                var radio2 = Add(panel, new RadioButton(), "link_Mode_2");
                var upDown = Add(panel, new NumericUpDown(), "link_Count_e");
                var bar = Add(panel, new ProgressBar(), "link_Progress_e");
                var track = Add(panel, new TrackBar(), "link_Length_e");
                var modeTrack = Add(panel, new TrackBar(), "link_Mode_t"); // no range id: the variable's own range
                var rich = Add(panel, new RichTextBox(), "link_Notes_e");
                var primary = new Label();
                var unitsLabel = new Label();
                // The view button fills the two labels it is given, the value in primary and the
                // units in unitsLabel.
                var view = Add(panel, new ControlViewButton(ControlViewButton.ControlViewButtonType.ValueButton, primary, unitsLabel), "link_Length_e");
                var ranger = Add(panel, new RangerControl(), "link_Length_e");
                // Each of the six controls from here differs from a bindable one in a single way:
                // there is no scalar Nothing, the guid part is not an id, the scalar name is
                // missing, 3 is beyond Mode's MaxRange of 2, a radio number is put on the string
                // scalar Notes, and Bare has no variable.
                Add(panel, new TextBox(), "link_Nothing_e");
                Add(panel, new TextBox(), "guidnot_a_guide");
                Add(panel, new TextBox(), "link_e");
                Add(panel, new RadioButton(), "link_Mode_3");
                Add(panel, new RadioButton(), "link_Notes_1");
                Add(panel, new TextBox(), "link_Bare_e");

                // Binding fills every linked control from the pool and returns the names it could
                // not bind in errors, one per line.
                host.Bind(panel, out string errors);

                Assert.Equal("2.3", guidBox.Text);
                Assert.Equal("2.3", box.Text);
                Assert.Equal("2.3", value.Text);
                Assert.Equal("mm", units.Text);
                Assert.Equal("2.3 mm", both.Text);
                Assert.True(check.Checked);
                Assert.Equal(new object[] { "Off", "Low", "High" }, combo.Items.Cast<object>().ToArray());
                Assert.Equal(2, combo.SelectedIndex);
                Assert.False(radio1.Checked);
                Assert.True(radio2.Checked);
                Assert.Equal("7", upDown.Text);
                Assert.Equal(7, upDown.Value);
                Assert.Equal(60, bar.Maximum);
                Assert.Equal(30, bar.Value);
                // For Length the track bar counts in hundredths, so 2.3 shows as 230.
                Assert.Equal(230, track.Value);
                Assert.Equal(2.3, length.GetDouble()); // showing the value on the track bar leaves it as it was
                Assert.Equal(new[] { 0, 2, 2 }, new[] { modeTrack.Minimum, modeTrack.Maximum, modeTrack.Value });
                Assert.Equal("hello", rich.Text);
                Assert.Equal("2.3", view.Text);
                Assert.Equal("2.3", primary.Text);
                Assert.Equal("mm", unitsLabel.Text);
                Assert.Equal("2.3 mm", ranger.Text);
                // Six bad names give exactly six lines, so no bindable control is reported by
                // mistake.
                string[] lines = errors.Split('\n');
                Assert.Equal(6, lines.Length);
                foreach (string name in new[] { "link_Nothing_e", "guidnot_a_guide", "link_e", "link_Mode_3", "link_Notes_1", "link_Bare_e" })
                    Assert.Contains(lines, line => line.Contains(name));

                // Controls write back at once with no pumping: the up button takes Count from 7 to
                // 8, and moving the Mode track bar to 1 sets Mode to 1.
                upDown.UpButton();
                Assert.Equal(8, count.GetNumericValue());
                modeTrack.Value = 1;
                Assert.Equal(1, mode.GetNumericValue());
            }
        }

        /// <summary>A text box the test types in: each character goes through KeyPress as typed ones do.</summary>
        private sealed class TypedTextBox : TextBox
        {
            /// <summary>
            /// Each character goes through OnKeyPress before it is appended, so the helper sees
            /// typing and not only a changed Text; the next test relies on this to keep pool
            /// updates off the box.
            /// </summary>
            public void Type(string text)
            {
                Text = string.Empty;
                foreach (char c in text)
                {
                    OnKeyPress(new KeyPressEventArgs(c));
                    Text += c;
                }
            }
        }

        [Fact]
        public void PoolChangesReachControlsOnIdleExceptTheOneBeingTypedIn()
        {
            using (var host = new TestHost())
            {
                Scalar length = host.AddScalar("Length", ValueStorageType.Double, TestHost.LengthVariable(), "5");
                Scalar width = host.AddScalar("Width", ValueStorageType.Double, TestHost.LengthVariable("Width"), "3");
                var panel = new Panel();
                var box = Add(panel, new TypedTextBox(), "link_Length_e");
                var label = Add(panel, new Label(), "link_Length_e");
                var widthLabel = Add(panel, new Label(), "link_Width_e");
                WinFormScalarFormControlHelper helper = host.Bind(panel, out string errors);
                var entered = new List<Guid>();
                helper.ValueEnteredAfterTimeout += (sender, e) => entered.Add(e.ScalarId);

                // Both controls show the new value only after messages are pumped.
                length.SetValue(7.0);
                Assert.True(TestHost.PumpUntil(() => box.Text == "7" && label.Text == "7"));

                // Once "9" is typed, new Length values from the pool no longer reach the box, and
                // the typed text is not yet written to the scalar.
                box.Type("9");
                length.SetValue(8.0);
                width.SetValue(4.0);
                // Waiting for the width label proves that an idle update has run, so the box
                // keeping "9" and Length staying 8 are checked after that update.
                Assert.True(TestHost.PumpUntil(() => widthLabel.Text == "4"));
                Assert.Equal("9", box.Text);
                Assert.Equal(8, length.GetDouble());

                // Allowing the timeout sends the typed value to the pool: ValueEnteredAfterTimeout
                // fires once with Length's id, Length becomes 9 and the label follows.
                helper.HandleActiveControlTimeout = true;
                Assert.True(TestHost.PumpUntil(() => entered.Count > 0, 8000));
                Assert.Equal(new[] { length.Id }, entered);
                Assert.Equal(9, length.GetDouble());
                Assert.True(TestHost.PumpUntil(() => label.Text == "9"));
            }
        }

        private sealed class Editable : IScalarsEditable
        {
            /// <summary>
            /// Ids added here are reported as not editable; IsValueInRange accepts every value, so
            /// this object adds no range errors of its own.
            /// </summary>
            public readonly List<Guid> Refused = new List<Guid>();

            public bool IsScalarEditable(Guid scalarId, int viewType) => !Refused.Contains(scalarId);

            public bool IsValueInRange(Guid scalarId, double value, out string errorMessage)
            {
                errorMessage = null;
                return true;
            }
        }

        [Fact]
        public void LimitsShowInToolTipsMoveTrackBarsAndEditabilityDisablesControls()
        {
            using (var host = new TestHost())
            {
                Variable variable = TestHost.LengthVariable();
                Scalar length = host.AddScalar("Length", ValueStorageType.Double, variable, "12.5", ranged: true);
                Scalar width = host.AddScalar("Width", ValueStorageType.Double, TestHost.LengthVariable("Width"), "3", ranged: true);
                host.Limits.SetRange(length.RangeId, 0, 100);
                host.Limits.SetRange(width.RangeId, 0, 10);
                // Heat is shown in F, where displayed = stored * 1.8 + 32, with one decimal.
                Variable fahrenheit = TestHost.Register(new Variable(TestHost.IdOf("varHeat"), "Heat", "F", 1.8, 32) { Precision = 1 });
                Scalar heat = host.AddScalar("Heat", ValueStorageType.Double, fahrenheit, "20", ranged: true);
                host.Limits.SetRange(heat.RangeId, 0, 100);
                var panel = new Panel();
                Add(panel, new TextBox(), "notes"); // not linked: its Tag stays null
                var box = Add(panel, new TextBox(), "link_Length_e");
                var track = Add(panel, new TrackBar(), "link_Length_e");
                var widthBox = Add(panel, new TextBox(), "link_Width_e");
                var heatTrack = Add(panel, new TrackBar(), "link_Heat_e");
                var editable = new Editable();
                WinFormScalarFormControlHelper helper = host.Bind(panel, out string errors, editable);

                // Length's track bar counts in hundredths: 2500 is 25.
                track.Value = 2500; // the linked text box beside it follows
                Assert.Equal(25, length.GetDouble(), 6);
                Assert.Equal("25", box.Text);
                Assert.Equal(680, heatTrack.Value); // 20 stored is 68.0 F
                // Heat's track bar counts in tenths: 500 is 50.0 F, and (50 - 32) / 1.8 = 10
                // stored.
                heatTrack.Value = 500;
                Assert.Equal(10, heat.GetDouble(), 6);

                Assert.Equal("0 to 100 mm", helper.GetToolTip(box));
                Assert.Equal(10000, track.Maximum);
                // After the range becomes 10 to 50, the track bar bounds follow in hundredths,
                // 1000 to 5000, once messages are pumped.
                host.Limits.SetRange(length.RangeId, 10, 50);
                Assert.True(TestHost.PumpUntil(() => track.Maximum == 5000));
                Assert.Equal(1000, track.Minimum);
                Assert.Equal("10 to 50 mm", helper.GetToolTip(box));
                // Width holds 3, which lies within 0 to 10, so its box starts without an error.
                Assert.Equal("", host.ErrorProvider.GetError(widthBox));
                host.Limits.SetRange(width.RangeId, 0, 2); // no track bar on it: the form is validated again
                // The error is checked with no pumping, so it is set during the SetRange call.
                Assert.Contains("0 to 2 mm", host.ErrorProvider.GetError(widthBox));

                Assert.True(box.Enabled);
                // Refusing Length takes effect only when UpdateFormEnable runs, and controls of
                // other scalars stay enabled.
                editable.Refused.Add(length.Id);
                helper.UpdateFormEnable(panel);
                Assert.False(box.Enabled);
                Assert.True(widthBox.Enabled);

                Guid other = TestHost.IdOf("rangeOther");
                host.Limits.SetRange(other, 0, 20);
                var limits = new List<ILimitsPool> { host.Limits };
                IVariablePreferences preferences = host.Variables.VariablePreferences;
                // Without an extra range id, 30 passes, because Length's own range is now 10 to
                // 50.
                Assert.Null(CScalarFormControlHelper.CheckValueInRange(30, length, variable, preferences, limits, null, out double limited));
                // Against the other range (0 to 20), 30 fails: the message gives the limits in
                // Length's units and the limited value comes back as the top of that range, 20.
                Assert.Contains("0 to 20 mm", CScalarFormControlHelper.CheckValueInRange(30, length, variable, preferences, limits, null, other, out limited));
                Assert.Equal(20, limited);
                // The overload with an extra 0 before the range id gives the same message.
                Assert.Contains("0 to 20 mm", CScalarFormControlHelper.CheckValueInRange(30, length, variable, preferences, limits, null, 0, other, out limited));
                // 15 lies within 0 to 20, so there is no message.
                Assert.Null(CScalarFormControlHelper.CheckValueInRange(15, length, variable, preferences, limits, null, other, out limited));
            }
        }

        [Fact]
        public void ViewButtonMenuOverridesTheUnitsOfItsScalar()
        {
            using (var host = new TestHost())
            {
                // 12.7 shows as 12.7 in the base unit mm and as 0.5 in inches (12.7 / 25.4).
                Scalar length = host.AddScalar("Length", ValueStorageType.Double, TestHost.LengthVariable(), "12.7");
                var panel = new Panel();
                var primary = new Label();
                var units = new Label();
                var view = Add(panel, new ControlViewButton(ControlViewButton.ControlViewButtonType.Standard, primary, units), "link_Length_e");
                var box = Add(panel, new TextBox(), "link_Length_e");
                WinFormScalarFormControlHelper helper = host.Bind(panel, out string errors);
                Assert.Equal("12.7", primary.Text);

                // The context menu of the Standard view button lists the variable's available
                // units with the base unit first.
                Menu.MenuItemCollection items = view.ContextMenu.MenuItems;
                Assert.Equal(new[] { "mm", "in" }, items.Cast<MenuItem>().Select(item => item.Text).ToArray());
                // Choosing "in" overrides the units of this scalar on every control bound to it,
                // the text box included, once messages are pumped.
                items[1].PerformClick();
                Assert.True(TestHost.PumpUntil(() => primary.Text == "0.5" && units.Text == "in" && box.Text == "0.5"));
                // The override is recorded per scalar, as one entry holding Length's id and the
                // chosen unit.
                var overrides = helper.GetScalarOverrideList();
                Assert.Equal(length.Id, overrides.Single().ScalarId);
                Assert.Equal("in", overrides.Single().Unit.Units);

                // Clearing removes the entries and brings the controls back to mm.
                helper.ClearScalarOverrideList();
                Assert.Empty(helper.GetScalarOverrideList());
                Assert.True(TestHost.PumpUntil(() => primary.Text == "12.7" && units.Text == "mm" && box.Text == "12.7"));

                // A dialog opened again takes the saved overrides before it binds.
                var again = new Panel();
                var againBox = Add(again, new TextBox(), "link_Length_e");
                // This second helper uses the same pool and variables but no limits pools; the
                // overrides list was taken before the clear above and still gives "in".
                using (var helper2 = new WinFormScalarFormControlHelper(host.Pool, host.Variables, host.Variables.VariablePreferences,
                    new List<ILimitsPool>(), null, 0, again))
                {
                    helper2.SetScalarOverrideList(overrides);
                    helper2.InitializeForm(again);
                    Assert.Equal("0.5", againBox.Text);
                }
            }
        }

        /// <summary>
        /// The dialog binds with the limits pool of this instrument, which is the only place
        /// Length's range is set in the next test.
        /// </summary>
        private sealed class Instrument : IInstrument, IInstrumentDataSupport
        {
            public ILimitsPool Limits { get; } = new LimitsPool();
        }

        /// <summary>A scalar dialog as a host derives it.</summary>
        private sealed class Dialog : ScalarFormUserControlBase
        {
            /// <summary>
            /// MasterForm returns this panel, which holds the bound controls and is what
            /// ValidateForm runs on.
            /// </summary>
            private readonly Panel _master = new Panel();
            public readonly List<Guid> Changed = new List<Guid>();

            /// <summary>
            /// Each control goes into the master panel and is also passed to AddControl.
            /// </summary>
            public Dialog(params Control[] controls)
            {
                _master.Controls.AddRange(controls);
                Controls.Add(_master);
                foreach (Control control in controls)
                    AddControl(control);
            }

            public override Panel MasterForm => _master;
            /// <summary>
            /// Gives the test access to the base class's PanelHelper and AnyErrors.
            /// </summary>
            public WinFormScalarFormControlHelper Helper => PanelHelper;
            public bool HasErrors => AnyErrors();
            public void Initialize(IInstrument instrument, ScalarPool pool, ErrorProvider errorProvider) =>
                InitializePanelHelper(instrument, pool, errorProvider);
            /// <summary>
            /// Records each scalar reported as changed, in the order the reports arrive.
            /// </summary>
            protected override void OnScalarChanged(Guid scalarId) => Changed.Add(scalarId);
        }

        [Fact]
        public void ScalarDialogBindsWithTheInstrumentsLimits()
        {
            using (var host = new TestHost())
            {
                Scalar length = host.AddScalar("Length", ValueStorageType.Double, TestHost.LengthVariable(), "5", ranged: true);
                Scalar width = host.AddScalar("Width", ValueStorageType.Double, TestHost.LengthVariable("Width"), "3");
                var instrument = new Instrument();
                ((LimitsPool)instrument.Limits).SetRange(length.RangeId, 0, 100);
                var box = new TextBox { Name = "link_Length_e" };
                var dialog = new Dialog(box);
                host.Form.Controls.Add(dialog);
                host.Form.Show();
                // Binding uses the instrument's limits, so Length shows 5 with no error.
                dialog.Initialize(instrument, host.Pool, host.ErrorProvider);
                Assert.Equal("5", box.Text);
                Assert.False(dialog.HasErrors);

                // 500 is beyond the instrument's 0 to 100: validation flags the box, and the
                // scalar keeps 5.
                box.Text = "500";
                dialog.Helper.ValidateForm(dialog.MasterForm);
                Assert.True(dialog.HasErrors);
                Assert.Equal(5, length.GetDouble());
                box.Enabled = false; // disabled controls do not count
                Assert.False(dialog.HasErrors);

                // All three sets happen inside one transaction, yet each scalar is reported once,
                // in the order it first changed: Length, then Width, although Length changed
                // twice.
                using (Transaction.On(host.Pool))
                {
                    length.SetValue(6.0);
                    width.SetValue(4.0);
                    length.SetValue(7.0);
                }
                Assert.Equal(new[] { length.Id, width.Id }, dialog.Changed);
            }
        }

        [Fact]
        public void ErrorHandlerShowsErrorsOnItsErrorProvider()
        {
            using (var host = new TestHost())
            {
                var box = new TextBox { Name = "entry" };
                // The form is shown so that the box is visible, because HasControlsInError ignores
                // hidden controls, as checked below.
                host.Form.Controls.Add(box);
                host.Form.Show();
                // An error set through ControlsInError appears on the ErrorProvider passed in
                // here.
                var handler = new WinFormsErrorHandler(host.ErrorProvider);
                Assert.False(handler.HasControlsInError);

                handler.ControlsInError.SetError(box, "Too big");
                Assert.Equal("Too big", host.ErrorProvider.GetError(box));
                Assert.True(handler.HasControlsInError);
                box.Visible = false; // hidden controls do not count
                Assert.False(handler.HasControlsInError);
                box.Visible = true;

                // Clearing sets the provider's text for the box back to "" and leaves no control
                // in error.
                handler.ControlsInError.ClearError(box);
                Assert.Equal("", host.ErrorProvider.GetError(box));
                Assert.False(handler.HasControlsInError);
            }
        }
    }
}
