using System.Drawing;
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
                ScalarManager2.Instance.Register(new ScalarDefinition(ScalarIds.StatusWhatToDisplay, "StatusWhatToDisplay", ValueStorageType.Int, defaultValue: "7"));
                Scalar mask = host.Pool.Add(ScalarIds.StatusWhatToDisplay);
                taken.Count = 2; taken.SetValue(0, 30); taken.SetValue(1, 120);
                point.Count = 2; point.SetValue(0, 3); point.SetValue(1, 10);

                var status = new StatusTextControl();
                host.Form.Controls.Add(status);
                host.Form.Show();
                status.InitializePanelHelper(host.Pool);
                var label = Find<Label>(status, "Link_StatusText1_E");
                var timeBar = Find<ProgressBar>(status, "Link_StatusTimeTaken_P");
                var pointBar = Find<ProgressBar>(status, "Link_StatusPointNumber_P");
                Assert.True(TestHost.PumpUntil(() => timeBar.Value == 30 && pointBar.Value == 3), timeBar.Value + "/" + timeBar.Maximum + " " + pointBar.Value);
                Assert.Equal("Measuring", label.Text);
                Assert.Equal(120, timeBar.Maximum);
                Assert.Equal(10, pointBar.Maximum);
                Assert.Equal("40", Find<Label>(status, "Link_StatusTimeLeft_E").Text);
                Assert.Equal("s", Find<Label>(status, "Link_StatusTimeLeft_U").Text);
                Assert.Equal("7", Find<Label>(status, "Link_StatusPointsLeft_E").Text);
                Assert.True(timeBar.Visible && pointBar.Visible && label.Visible);
                Assert.True(label.Bottom <= timeBar.Top && timeBar.Bottom <= pointBar.Top && pointBar.Bottom <= status.Height);

                mask.SetValue((double)(StatusControlDisplayItems.Text1 | StatusControlDisplayItems.FlashText1));
                Assert.True(TestHost.PumpUntil(() => !timeBar.Visible));
                Assert.False(pointBar.Visible);
                Assert.False(Find<Control>(status, "timeLeftPanel").Visible);
                Assert.True(label.Visible);
                Assert.True(TestHost.PumpUntil(() => label.BackColor == SystemColors.Highlight, 3000));
                Assert.Equal(SystemColors.HighlightText, label.ForeColor);
                Assert.True(TestHost.PumpUntil(() => label.BackColor == SystemColors.Window, 3000));
                Assert.True(TestHost.PumpUntil(() => label.BackColor == SystemColors.Highlight, 3000));

                mask.SetValue((double)StatusControlDisplayItems.Text1);
                Assert.True(TestHost.PumpUntil(() => label.BackColor == SystemColors.Window));
                Assert.Equal(SystemColors.ControlText, label.ForeColor);
                TestHost.PumpUntil(() => false, 1300);
                Assert.Equal(SystemColors.Window, label.BackColor);
                status.Dispose();
            }
        }
    }
}
