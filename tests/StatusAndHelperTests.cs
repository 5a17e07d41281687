/*
 * Covers the status panel, the scalar-extraction helper, the scalar reference list written beside
 * a text file, and the choice list built from a variable. Each test registers its own scalars and
 * variables through TestHost before building the component under test. The UI tests wait through
 * TestHost.PumpUntil, because the panel's updates and flashing are timer-driven and do not happen
 * within the call that changes a scalar. The reference-list test works in a unique temp folder,
 * which it always deletes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;
using Xunit;

namespace CalroVex.CommonComponents.FormHelper.Tests
{
    public class StatusAndHelperTests
    {
        private static T Find<T>(Control parent, string name) where T : Control
        {
            // The search includes nested children, and the first match is taken; a missing name
            // throws.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void StatusPanelShowsTheStatusScalarsAndFollowsTheMask()
        {
            using (var host = new TestHost())
            {
                Scalar text = host.AddScalar("StatusText1", ValueStorageType.String, defaultValue: "Measuring");
                Scalar taken = host.AddScalar("StatusTimeTaken", ValueStorageType.Int, isList: true);
                Scalar point = host.AddScalar("StatusPointNumber", ValueStorageType.Int, isList: true);
                host.AddScalar("StatusTimeLeft", ValueStorageType.Int, TestHost.Register(new Variable(TestHost.IdOf("varSeconds"), "Seconds", "s") { Precision = 0 }), "40");
                host.AddScalar("StatusPointsLeft", ValueStorageType.Int, TestHost.Register(new Variable(TestHost.IdOf("varPoints"), "Points") { Precision = 0 }), "7");
                // The definition is registered before Pool.Add so that the added scalar takes its
                // type and default from it.
                ScalarManager2.Instance.Register(new ScalarDefinition(ScalarIds.StatusWhatToDisplay, "StatusWhatToDisplay", ValueStorageType.Int, defaultValue: "7"));
                Scalar mask = host.Pool.Add(ScalarIds.StatusWhatToDisplay);
                // For each list scalar, index 0 is the current value and index 1 the bar's
                // maximum: 30 of 120 and 3 of 10.
                taken.Count = 2; taken.SetValue(0, 30); taken.SetValue(1, 120);
                point.Count = 2; point.SetValue(0, 3); point.SetValue(1, 10);

                var status = new StatusTextControl();
                host.Form.Controls.Add(status);
                host.Form.Show();
                status.InitializePanelHelper(host.Pool);
                var label = Find<Label>(status, "Link_StatusText1_E");
                var timeBar = Find<ProgressBar>(status, "Link_StatusTimeTaken_P");
                var pointBar = Find<ProgressBar>(status, "Link_StatusPointNumber_P");
                // The bars fill asynchronously. On timeout, the message shows the values reached.
                Assert.True(TestHost.PumpUntil(() => timeBar.Value == 30 && pointBar.Value == 3), timeBar.Value + "/" + timeBar.Maximum + " " + pointBar.Value);
                Assert.Equal("Measuring", label.Text);
                Assert.Equal(120, timeBar.Maximum);
                Assert.Equal(10, pointBar.Maximum);
                // For each scalar, the control whose name ends in _E holds the value and _U holds
                // the unit.
                Assert.Equal("40", Find<Label>(status, "Link_StatusTimeLeft_E").Text);
                Assert.Equal("s", Find<Label>(status, "Link_StatusTimeLeft_U").Text);
                Assert.Equal("7", Find<Label>(status, "Link_StatusPointsLeft_E").Text);
                Assert.True(timeBar.Visible && pointBar.Visible && label.Visible);
                // The label and the two bars are stacked from top to bottom inside the panel.
                Assert.True(label.Bottom <= timeBar.Top && timeBar.Bottom <= pointBar.Top && pointBar.Bottom <= status.Height);

                // A mask of only Text1 with flashing hides both bars and the time-left panel, and
                // the label alternates between highlight colors and the window background.
                mask.SetValue((double)(StatusControlDisplayItems.Text1 | StatusControlDisplayItems.FlashText1));
                Assert.True(TestHost.PumpUntil(() => !timeBar.Visible));
                Assert.False(pointBar.Visible);
                Assert.False(Find<Control>(status, "timeLeftPanel").Visible);
                Assert.True(label.Visible);
                // Each flash phase is given up to 3000 ms to appear.
                Assert.True(TestHost.PumpUntil(() => label.BackColor == SystemColors.Highlight, 3000));
                Assert.Equal(SystemColors.HighlightText, label.ForeColor);
                Assert.True(TestHost.PumpUntil(() => label.BackColor == SystemColors.Window, 3000));
                Assert.True(TestHost.PumpUntil(() => label.BackColor == SystemColors.Highlight, 3000));

                // Text1 alone stops the flashing. The label returns to the window and control-text
                // colors, and waiting 1300 ms shows it stays that way.
                mask.SetValue((double)StatusControlDisplayItems.Text1);
                Assert.True(TestHost.PumpUntil(() => label.BackColor == SystemColors.Window));
                Assert.Equal(SystemColors.ControlText, label.ForeColor);
                TestHost.PumpUntil(() => false, 1300);
                Assert.Equal(SystemColors.Window, label.BackColor);
            }
        }
    
        [Fact]
        public void ExtractedScalarGivesValueWithUnitsAndName()
        {
            using (var host = new TestHost())
            {
                Scalar length = host.AddScalar("ExtractedLength", ValueStorageType.Double, TestHost.LengthVariable(), "12.5");
                Scalar flag = host.AddScalar("ExtractedFlag", ValueStorageType.Bool, defaultValue: "true");
                Scalar plain = host.AddScalar("ExtractedPlain", ValueStorageType.Int, defaultValue: "3");
                var helper = new ScalarExtractedHelper();
                var prefs = host.Variables.VariablePreferences;

                // A Text on the ScalarExtracted overrides the name, and without one the variable's
                // name is used. The value uses the variable's precision and its unit, separated by
                // a space.
                Assert.Equal("12.50 mm", helper.ExtractNameAndValueFromScalar(length, new ScalarExtracted { Text = "Gap" }, prefs, out string name));
                Assert.Equal("Gap", name);
                Assert.Equal("12.50 mm", helper.ExtractNameAndValueFromScalar(length, new ScalarExtracted(), prefs, out name));
                Assert.Equal("Length", name);
                // A bool gives Yes or No followed by a space, because it has no unit.
                Assert.Equal("Yes ", helper.ExtractNameAndValueFromScalar(flag, new ScalarExtracted { Text = "Ready" }, prefs, out name));
                flag.SetValue(false);
                Assert.Equal("No ", helper.ExtractNameAndValueFromScalar(flag, new ScalarExtracted { Text = "Ready" }, prefs, out name));
                Assert.Equal("Ready", name);
                // An int scalar with no variable yields an empty value and an empty name.
                Assert.Equal("", helper.ExtractNameAndValueFromScalar(plain, new ScalarExtracted(), prefs, out name));
                Assert.Equal("", name);
            }
        }

        [Fact]
        public void ScalarRefListIsWrittenBesideTheTextFile()
        {
            // Mode has switch texts, while RefWidth and RefGap share the length variable, which
            // has none.
            TestHost.Register(new Variable(TestHost.IdOf("varMode"), "Mode") { SwitchTexts = new[] { "Fast", "Slow" } });
            foreach (string name in new[] { "RefMode", "RefWidth", "RefGap" })
                ScalarManager2.Instance.Register(new ScalarDefinition(TestHost.IdOf(name), name, ValueStorageType.Int,
                    name == "RefMode" ? TestHost.IdOf("varMode") : TestHost.LengthVariable().Id));
            string folder = Path.Combine(Path.GetTempPath(), "ScalarRef" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "report.txt");
                // References are scalar names in braces. NotAScalar is not registered, and
                // RefWidth appears twice but is expected only once.
                File.WriteAllLines(file, new[] { "Width: {RefWidth} wide", "Mode {RefMode}", "no reference", "{NotAScalar}", "again {RefWidth}", "Gap {RefGap}" });
                // The XML gets the text file's name with the .xml extension.
                ScalarRefHelper.BuildScalarRefList(file, new VariablePreferences());

                string xmlFile = Path.Combine(folder, "report.xml");
                Assert.Equal("<ScalarVarRecSet>", File.ReadAllLines(xmlFile)[1]); // written with its indenting settings
                XDocument xml = XDocument.Load(xmlFile);
                var recs = xml.Root.Elements("ScalarVarRec").ToList();
                // Each referenced scalar gets one record, sorted by name.
                Assert.Equal(new[] { "RefGap", "RefMode", "RefWidth" }, recs.Select(r => (string)r.Attribute("name")));
                Assert.Equal(new[] { "Length", "Mode", "Length" }, recs.Select(r => (string)r.Element("RefText")));
                Assert.Equal(new[] { "Fast", "Slow" }, recs[1].Descendants("SwitchText").Select(t => t.Value));
                Assert.Empty(recs[2].Descendants("SwitchText"));
                // RefGap and RefWidth share a variable: the list is read back keyed by variable
                var read = (System.Collections.IDictionary)typeof(ScalarRefHelper)
                    .GetMethod("ReadScalarRefList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .Invoke(null, new object[] { xmlFile });
                // Three records refer to only two variables, so the dictionary holds two entries.
                Assert.Equal(2, read.Count);

                // When the text file is missing, nothing is written and no exception escapes.
                ScalarRefHelper.BuildScalarRefList(Path.Combine(folder, "missing.txt"), new VariablePreferences());
                Assert.False(File.Exists(Path.Combine(folder, "missing.xml")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ChoiceListHoldsSwitchTextsOrListedVariableNames()
        {
            var handler = new VariablesHandler();
            var prefs = handler.VariablePreferences;
            Variable mode = TestHost.Register(new Variable(TestHost.IdOf("varChoiceMode"), "ChoiceMode") { SwitchTexts = new[] { "Off", "On" } });
            Variable count = TestHost.Register(new Variable(TestHost.IdOf("varChoiceCount"), "Count"));
            Variable list = TestHost.Register(new Variable(TestHost.IdOf("varChoiceList"), "Which")
            {
                VariableList = new[] { TestHost.LengthVariable().Id, count.Id }
            });

            // A variable with switch texts offers them as they are.
            Assert.Equal(new[] { "Off", "On" }, new ScalarFormList(mode, handler, prefs, null));
            // A variable list offers the names of the listed variables. The unit is added in
            // parentheses where one exists, so Count, which has none, stays bare.
            Assert.Equal(new[] { "Length (mm)", "Count" }, new ScalarFormList(list, handler, prefs, null));
            // With includeUnits false, only the names remain.
            Assert.Equal(new[] { "Length", "Count" }, new ScalarFormList(list, handler, prefs, null, includeUnits: false));
        }
    }
}
