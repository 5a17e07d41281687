/*
 * Binds a text box to a length scalar by its name and checks that it shows the default, converts
 * typed inches to stored millimetres, and rejects unparsable text, an unknown unit and an
 * out-of-range value, keeping the last good value.
 */
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using Xunit;

namespace CalroVex.CommonComponents.FormHelper.Tests
{
    public class TextEntryTests
    {
        [Fact]
        public void TypedTextIsParsedWithUnitsAndRangeChecked()
        {
            using (var host = new TestHost())
            {
                Scalar length = host.AddScalar("Length", ValueStorageType.Double, TestHost.LengthVariable(), "5", ranged: true);
                host.Limits.SetRange(length.RangeId, 0, 100);
                var box = new TextBox { Name = "link_Length_e" };
                var panel = new Panel();
                panel.Controls.Add(box);
                WinFormScalarFormControlHelper helper = host.Bind(panel, out string errors);
                Assert.True(string.IsNullOrEmpty(errors), errors);
                Assert.Equal("5", box.Text);

                // 2 in becomes 2 × 25.4 = 50.8 mm through the variable's 1/25.4 unit factor, and
                // the box then shows the stored millimetres.
                box.Text = "2 in";
                Assert.True(helper.ControlToData(box));
                Assert.Equal(50.8, length.GetDouble(), 6);
                Assert.Equal("50.8", box.Text);
                Assert.Equal("", host.ErrorProvider.GetError(box));

                // "500 mm" parses, but it lies outside the 0 to 100 range set above.
                foreach (string bad in new[] { "abc", "3 furlongs", "500 mm" })
                {
                    box.Text = bad;
                    helper.ValidateForm(panel);
                    Assert.Equal(50.8, length.GetDouble(), 6);
                    Assert.NotEqual("", host.ErrorProvider.GetError(box));
                    Assert.True(helper.ControlsInError.HasControlsInError);
                }
            }
        }
    }
}
