/*
 * Exercises the scalar list views inside a TestHost form by sending raw window messages straight
 * to the controls and reading the resulting rows back as strings. Show wires a view to the host's
 * variables, preferences and limits, places it on the form and only then hands it the scalar pool.
 * Rows, RowY and Editor observe the view, and Click, Key and Char drive it. MessageBoxes and
 * AnswerFileDialog use 100 ms timers that poll Application.OpenForms, because message boxes and
 * file dialogs block the test thread in their own modal loop until someone closes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalroVex.CommonComponents.FormHelper.ScalarView;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.LightlistView;
using CalroVex.Utils;
using Xunit;

namespace CalroVex.CommonComponents.FormHelper.Tests
{
    public class ScalarListTests
    {
        /// <summary>
        /// The in-place editor beeps on refused input. Without a sound device Mono plays SystemSounds.Beep on a null
        /// audio device whose play loop never ends, and the run hangs when xunit unloads the test AppDomain: give ALSA
        /// a null sound device before the first beep loads it.
        /// </summary>
        static ScalarListTests()
        {
            // The file sits in the shared temp folder and is rewritten on each run;
            // SetEnvironmentVariable with no target changes only this process's environment.
            string config = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "formhelper-tests-alsa.conf");
            System.IO.File.WriteAllText(config, "pcm.!default { type null }\n");
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", config);
        }

        [Fact]
        public void ScalarListShowsGroupsExpandsListsAndTakesCheckedValues()
        {
            // The pool has no results file here, unlike the user-scalar test, which passes one so
            // that log records can be checked.
            var pool = new ResultsScalars();
            // Any message box shown during the test is closed, and its text is not checked.
            using (new MessageBoxes())
            using (var host = new TestHost(pool))
            {
                // Length is ranged, so its range id gets the limits 0 to 100 on the next line;
                // those limits make the later edit to 500 fail.
                Scalar length = host.AddScalar("Length", ValueStorageType.Double, TestHost.LengthVariable(), "5", ranged: true);
                host.Limits.SetRange(length.RangeId, 0, 100);
                Scalar widths = host.AddScalar("Widths", ValueStorageType.Double, TestHost.LengthVariable("Width"), isList: true);
                // Two entries are stored, and only index 1 is set. The view numbers entries from
                // 1, so the expanded rows show Width[1] as 0.00 and Width[2] as 7.50.
                widths.Count = 2;
                widths.SetValue(1, 7.5);
                // A scalar that is not visible must not appear in the rows at all.
                host.AddScalar("Hidden", ValueStorageType.Double, TestHost.LengthVariable("Hidden")).Visible = false;
                // Area has precision 1, so ZoneArea's default "3" shows as "3.0" with unit mm2
                // under the Results Zone group.
                Variable area = TestHost.Register(new Variable(TestHost.IdOf("varArea"), "Area", "mm2") { Precision = 1 });
                ScalarManager2.Instance.Register(new ScalarDefinition(TestHost.IdOf("ZoneArea"), "ZoneArea", ValueStorageType.Double, area.Id, "3"));
                pool.AddBucket(ResultsScalars.ResultsZone).Add(TestHost.IdOf("ZoneArea"));
                Assert.Equal(ResultsScalars.AddUserScalarResult.Added, pool.AddUserScalar("Offset", "2", true));
                ScalarListView list = Show(new ScalarListView(), host, pool);

                // Group headers have an empty value and unit, the list appears as a single
                // "Width..." row, and Hidden is absent.
                string[] collapsed = { "Main||", "Length|5.00|mm", "Width...||", "User||", "Offset|2|", "Results Zone||", "Area|3.0|mm2" };
                Assert.Equal(collapsed, Rows(list));
                // Clicking at x = 5 on the list row toggles it, here RowY(2) = 20 + 36 + 9 = 65.
                // The second click at the same spot collapses it again.
                Click(list, 5, RowY(2));
                Assert.Equal(new[] { "Main||", "Length|5.00|mm", "Width...||", "Width[1]|0.00|mm", "Width[2]|7.50|mm" }, Rows(list).Take(5));
                Click(list, 5, RowY(2));
                Assert.Equal(collapsed, Rows(list));
                // The row for the whole list is the wrapper with a negative ListIndex. Individual
                // entries have an index of 0 or more.
                ScalarWrapper listRow = list.LightData.OfType<ScalarWrapper>().Single(w => w.Scalar.Id == widths.Id && w.ListIndex < 0);
                Assert.False(listRow.SetColumnObjectData(1, "3")); // the row of the whole list has no value to set

                // Where the click lands decides the column that F2 edits. Here x = 210 picks the
                // value; the name-edit tests click at x = 5 instead.
                Click(list, 210, RowY(1));
                Key(list, Keys.F2);
                // The editor opens with the value as formatted for display, with two decimals from
                // the length variable.
                Assert.Equal("5.00", Editor(list).Text);
                Editor(list).Text = "20";
                Key(Editor(list), Keys.Enter);
                // Enter commits the value and removes the editor, and the row shows 20 with the
                // display precision.
                Assert.Null(Editor(list));
                Assert.Equal("Length|20.00|mm", Rows(list)[1]);
                // "500" is outside the 0 to 100 range and "abc" is not a number. After each one is
                // refused, clicking the row again closes the editor and the stored value stays 20.
                foreach (string bad in new[] { "500", "abc" })
                {
                    Key(list, Keys.F2);
                    Editor(list).Text = bad;
                    Key(Editor(list), Keys.Enter);
                    Click(list, 210, RowY(1));
                    Assert.Null(Editor(list));
                    Assert.Equal(20, length.GetDouble(), 6);
                }
            }
        }

        [Fact]
        public void UserScalarsAreAddedEditedRenamedAndRemoved()
        {
            // ResultsLog collects the message of every record, and the last assertions compare
            // them in order.
            var log = new ResultsLog();
            var pool = new ResultsScalars(new ResultsFile(log));
            using (var boxes = new MessageBoxes())
            using (var host = new TestHost(pool))
            {
                // A unique folder keeps the preference paths of parallel or repeated runs apart,
                // and it is deleted at the end.
                string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UserScalars" + Guid.NewGuid().ToString("N"));
                host.App.Prefs = new AppPrefs(folder);
                host.AddScalar("Length", ValueStorageType.Double, TestHost.LengthVariable(), "5");
                var list = Show(new ResultsScalarListView { AllowEditingAllColumns = true, CommandsEnabled = true, SupportUndoAndLog = true }, host, pool);
                // With no user scalar, only Add and Load are enabled.
                Assert.Equal("UserScalarsAdd UserScalarsLoad", Enabled(list));

                Assert.True(list.HandleCmd(new MenuItemWrapper("UserScalarsAdd")));
                // Add opens a name editor, and the new scalar starts at value 1. This view shows
                // two columns, plus a trailing row for adding a scalar.
                TypeAndEnter(list, "Gain");
                Assert.Equal(new[] { "Main|", "Length|5.00", "User|", "Gain|1", "Click here to add a scalar|" }, Rows(list));

                list.HandleCmd(new MenuItemWrapper("UserScalarsAdd"));
                // The check for an existing name ignores case, so "length" collides with Length.
                // MessageBoxes records the refusal as "title: text", and no scalar is added.
                Editor(list).Text = "length";
                Key(Editor(list), Keys.Enter);
                Assert.Equal(new[] { "Add Scalar: A scalar with this name already exists." }, boxes.Seen);
                Assert.Equal(1, pool.UserScalars.Count);

                // Selecting a user scalar's row enables editing, removing and saving.
                Click(list, 210, RowY(3));
                Assert.Equal("UserScalarsAdd UserScalarsEditValue UserScalarsRemove UserScalarsRemoveAll UserScalarsSave UserScalarsLoad",
                    Enabled(list));
                list.HandleCmd(new MenuItemWrapper("UserScalarsEditValue"));
                TypeAndEnter(list, "4");
                // Clicking the name column and pressing F2 renames the selected user scalar; its
                // value of 4 is kept.
                Click(list, 5, RowY(3));
                Key(list, Keys.F2);
                Editor(list).Text = "Factor";
                Key(Editor(list), Keys.Enter);
                Assert.Equal(new[] { "Main|", "Length|5.00", "User|", "Factor|4", "Click here to add a scalar|" }, Rows(list));
                // Renaming to a name that is already taken is refused with a second message box,
                // and the rows stay unchanged.
                Click(list, 5, RowY(3));
                Key(list, Keys.F2);
                Editor(list).Text = "Length";
                Key(Editor(list), Keys.Enter);
                Assert.Equal(2, boxes.Seen.Count);
                Assert.Equal(new[] { "Main|", "Length|5.00", "User|", "Factor|4", "Click here to add a scalar|" }, Rows(list));

                list.HandleCmd(new MenuItemWrapper("UserScalarsAdd"));
                TypeAndEnter(list, "Bias");
                // With the non-user Length row selected, Remove is not listed as enabled.
                // HandleCmd still returns true, but nothing is removed and two user scalars
                // remain.
                Click(list, 5, RowY(1));
                Assert.Equal("UserScalarsAdd UserScalarsEditValue UserScalarsRemoveAll UserScalarsSave UserScalarsLoad", Enabled(list));
                Assert.True(list.HandleCmd(new MenuItemWrapper("UserScalarsRemove")));
                Assert.Equal(2, pool.UserScalars.Count);
                // Row 3 is Factor, so removing it leaves Bias as the only user scalar.
                Click(list, 5, RowY(3));
                list.HandleCmd(new MenuItemWrapper("UserScalarsRemove"));
                Assert.Equal(new[] { "Main|", "Length|5.00", "User|", "Bias|1", "Click here to add a scalar|" }, Rows(list));

                // The answer must be armed before HandleCmd, because the dialog blocks until the
                // timer fills it in. A 300-character file name makes the save fail with a message
                // box.
                AnswerFileDialog(System.IO.Path.Combine(folder, new string('a', 300) + ".txt"));
                list.HandleCmd(new MenuItemWrapper("UserScalarsSave"));
                Assert.Equal(3, boxes.Seen.Count);
                Assert.StartsWith("User scalars not saved: ", boxes.Seen[2]);
                // The Scalars subfolder does not exist yet. The save into it succeeds, as the
                // later load that restores Bias shows.
                string file = System.IO.Path.Combine(folder, "Scalars", "saved.txt");
                AnswerFileDialog(file);
                list.HandleCmd(new MenuItemWrapper("UserScalarsSave"));
                list.HandleCmd(new MenuItemWrapper("UserScalarsRemoveAll"));
                Assert.Equal(new[] { "Main|", "Length|5.00", "User|", "Click here to add a scalar|" }, Rows(list));
                AnswerFileDialog(file);
                list.HandleCmd(new MenuItemWrapper("UserScalarsLoad"));
                Assert.Equal(new[] { "Main|", "Length|5.00", "User|", "Bias|1", "Click here to add a scalar|" }, Rows(list));
                // Only deleting, removing all and loading write log records. The adds, renames and
                // both saves add none.
                Assert.Equal(new[] { "User scalar Factor deleted.", "All user scalars deleted.", "User scalars loaded from " + file + "." }, log.Records);
                list.HandleCmd(new MenuItemWrapper("UserScalarsRemoveAll"));
                Assert.Equal("UserScalarsAdd UserScalarsLoad", Enabled(list));
                // Turning commands off makes TweakMenuItem report none of the user-scalar
                // commands.
                list.CommandsEnabled = false;
                Assert.Equal("", Enabled(list));

                var handler = new CountingHandler(); // a preference change reloads the user scalars once per list
                list.VariablesHandler = handler;
                // Assigning the same pool twice must not subscribe twice, so one preference change
                // gives exactly one load.
                list.Scalars = pool;
                list.Scalars = pool;
                ((VariablePreferences)handler.VariablePreferences).UnitSystem = "US";
                Assert.Equal(1, handler.Loads);
                // After Dispose the view no longer reacts to preference changes, so the count
                // stays 1.
                list.Dispose();
                ((VariablePreferences)handler.VariablePreferences).UnitSystem = "SI";
                Assert.Equal(1, handler.Loads);
                System.IO.Directory.Delete(folder, true);
            }
        }

        /// <summary>A results document whose log keeps the messages of its records.</summary>
        private sealed class ResultsLog : IResultsDoc, IHasResultsLog
        {
            /// <summary>
            /// Messages are kept in arrival order. Level, message id and zone name are dropped.
            /// </summary>
            public readonly List<string> Records = new List<string>();

            /// <summary>
            /// Only the message text is stored.
            /// </summary>
            public void AddResultsLogRecord(byte level, ushort messageId, string message, string zoneName) => Records.Add(message);
        }

        /// <summary>Answers the next file dialog (Mono's DialogForm) as a user does: types fileName and clicks Save or Open.</summary>
        private static void AnswerFileDialog(string fileName)
        {
            // Timer ticks keep firing while a modal dialog runs its own message loop. The timer
            // disposes itself once the dialog is found, so it answers just one dialog.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
                if (dialog == null) return;
                timer.Dispose();
                // Requiring the exact ComboBox type excludes subclasses. The editable drop-down is
                // taken as the file-name box.
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
            timer.Start();
        }

        /// <summary>A host's variables handler that counts the reloads asked of it.</summary>
        private sealed class CountingHandler : IVariablesHandler
        {
            /// <summary>
            /// Everything except LoadSettings goes to a real handler, so preference changes still
            /// raise its events.
            /// </summary>
            private readonly VariablesHandler _handler = new VariablesHandler();
            public int Loads;
            public IVariablePreferences VariablePreferences => _handler.VariablePreferences;
            public VariableOverrideCollection SystemOverrides => _handler.SystemOverrides;
            public IVariableDisplay GetVariable(Guid variableId) => _handler.GetVariable(variableId);
            /// <summary>
            /// Each reload request is counted instead of loading anything.
            /// </summary>
            public void LoadSettings(VariablesHandlerSettingsType type, object source) => Loads++;
        }

        [Fact]
        public void InPlaceEditorRefusesWhatItIsSetToRefuse()
        {
            var pool = new ResultsScalars();
            using (var boxes = new MessageBoxes())
            using (var host = new TestHost(pool))
            {
                host.AddScalar("Length", ValueStorageType.Double, TestHost.LengthVariable(), "5");
                // This second text box exists only to take the focus away from the in-place editor
                // later.
                var other = new TextBox();
                host.Form.Controls.Add(other);
                var list = Show(new ResultsScalarListView { AllowEditingAllColumns = true }, host, pool);

                Click(list, 5, RowY(1));
                Key(list, Keys.F2);
                TextBox name = Editor(list);
                name.Text = "";
                // Characters are sent one at a time, as typing would. Spaces and the symbols + - *
                // / ^ ( ) : # are dropped, and only the letters remain.
                foreach (char c in "a b+c-d*e/f^g(h)i:j#k") Char(name, c);
                Assert.Equal("abcdefghijk", name.Text);
                // An empty name and the all-digit name "12" are both refused: Enter leaves the
                // same editor open.
                foreach (string refused in new[] { "", "12" })
                {
                    name.Text = refused;
                    Key(name, Keys.Enter);
                    Assert.Same(name, Editor(list));
                }
                // Escape closes the editor without applying anything.
                Key(name, Keys.Escape);
                Assert.Null(Editor(list));

                Click(list, 210, RowY(1));
                Key(list, Keys.F2);
                TextBox value = Editor(list);
                // A non-numeric value is refused on Enter, and the editor stays open.
                value.Text = "abc";
                Key(value, Keys.Enter);
                Assert.Same(value, Editor(list));
                // When the editor loses focus, it closes, its text goes back to "5.00" and the row
                // is unchanged. No message box appears along this path.
                other.Focus();
                Assert.True(TestHost.PumpUntil(() => Editor(list) == null));
                Assert.Equal("5.00", value.Text);
                Assert.Equal("Length|5.00", Rows(list)[1]);
                Assert.Empty(boxes.Seen);
            }
        }

        /// <summary>
        /// Handler, preferences and limits are set before InitializeControl. The view is added and
        /// the form shown before Scalars is assigned last.
        /// </summary>
        private static T Show<T>(T list, TestHost host, ResultsScalars pool) where T : ScalarListView
        {
            list.VariablesHandler = host.Variables;
            list.Preferences = host.Variables.VariablePreferences;
            list.Limits = new List<ILimitsPool> { host.Limits };
            list.Dock = DockStyle.Fill;
            list.InitializeControl();
            host.Form.Controls.Add(list);
            host.Form.Show();
            list.Scalars = pool;
            return list;
        }

        /// <summary>The visible rows, their cells joined with '|'.</summary>
        private static string[] Rows(ScalarListView list)
        {
            // Rows that are not ScalarWrapper, such as group headers, are always kept, and
            // wrappers only while Visible. Each cell becomes text through Convert.ToString, so a
            // null cell gives an empty string.
            return list.LightData.Cast<IObjectList>().Where(r => !(r is ScalarWrapper w) || w.Visible)
                .Select(r => string.Join("|", Enumerable.Range(0, list.LightHeaders.Count).Select(i => Convert.ToString(r.GetColumnObjectData(i)))))
                .ToArray();
        }

        private static int RowY(int visibleRow)
        {
            // The view is expected to have a 20 px header and 18 px rows, and adding 9 hits the
            // middle of a row. For example, RowY(1) = 20 + 18 + 9 = 47 for the first row under the
            // header.
            return 20 + 18 * visibleRow + 9;
        }

        private static TextBox Editor(ScalarListView list)
        {
            // While a cell is being edited, its editor is the view's only TextBox child, and null
            // means no edit is open. SingleOrDefault throws if there are two.
            return list.Controls.OfType<TextBox>().SingleOrDefault();
        }

        private static string Enabled(ResultsScalarListView list)
        {
            string[] commands = { "UserScalarsAdd", "UserScalarsEditValue", "UserScalarsRemove", "UserScalarsRemoveAll",
                                  "UserScalarsSave", "UserScalarsLoad" };
            // TweakMenuItem returns whether the view handles a command. Only handled and enabled
            // commands are listed, in this fixed order, separated by spaces.
            return string.Join(" ", commands.Select(c => new MenuItemWrapper(c))
                .Where(item => list.TweakMenuItem(item) && item.Enabled).Select(item => item.MenuCmd));
        }

        private static void TypeAndEnter(ScalarListView list, string text)
        {
            // The editor is looked up again for each character and for Enter.
            foreach (char c in text) Char(Editor(list), c);
            Key(Editor(list), Keys.Enter);
        }

        private static void Send(Control control, int message, IntPtr wParam, IntPtr lParam)
        {
            // OnMessage runs the control's handler at once on this thread, with no message queue
            // in between. Reading Handle creates the handle if it does not exist yet.
            Message m = Message.Create(control.Handle, message, wParam, lParam);
            control.WindowTarget.OnMessage(ref m);
        }

        private static void Key(Control control, Keys key)
        {
            // The virtual key code goes in wParam, and lParam carries no repeat or scan data.
            Send(control, 0x100, (IntPtr)(int)key, IntPtr.Zero);   // WM_KEYDOWN
        }

        private static void Char(Control control, char c)
        {
            Send(control, 0x102, (IntPtr)c, IntPtr.Zero);   // WM_CHAR
        }

        private static void Click(Control control, int x, int y)
        {
            // lParam packs y into the high word and x into the low word, so x = 5, y = 47 gives
            // (47 << 16) | 5 = 3080197. wParam 1 marks the left button as down.
            Send(control, 0x201, (IntPtr)1, (IntPtr)((y << 16) | x));   // WM_LBUTTONDOWN
            Send(control, 0x202, IntPtr.Zero, (IntPtr)((y << 16) | x));   // WM_LBUTTONUP
        }

        /// <summary>Closes each message box (Mono's MessageBoxForm) shown while it lives and records its "title: text".</summary>
        private sealed class MessageBoxes : IDisposable
        {
            /// <summary>
            /// Texts are kept in the order the boxes were closed.
            /// </summary>
            public readonly List<string> Seen = new List<string>();
            private readonly Timer _timer = new Timer { Interval = 100 };

            public MessageBoxes()
            {
                _timer.Tick += (s, e) =>
                {
                    // ToList copies the matches first, because closing a box changes OpenForms
                    // while it is being enumerated.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // The text is read from a private field through reflection. If that field
                        // is missing, the entry is just the title followed by ": ".
                        FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        Seen.Add(box.Text + ": " + text?.GetValue(box));
                        box.Close();
                    }
                };
                _timer.Start();
            }

            public void Dispose()
            {
                // Once disposed, the timer closes no more boxes.
                _timer.Dispose();
            }
        }
    }
}
