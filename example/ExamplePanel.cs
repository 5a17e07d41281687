/*
 * Builds a scalar dialog whose rows of controls are stacked top to bottom on a docked master
 * panel, each control named after the scalar it shows. The constructor places every row, then
 * calls InitializePanelHelper with the instrument, pool and error provider, and hooks the helper's
 * timeout event. Scalar changes and timed-out commits both end up as text in one status label,
 * which names the scalar through its registered definition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.Misc.CustomControls;

namespace CalroVex.CommonComponents.FormHelper.Example
{
	/// <summary>
	/// A scalar dialog: its controls are named link_&lt;ScalarName&gt;_&lt;marker&gt; and bound by the base class.
	/// </summary>
	internal sealed class ExamplePanel : ScalarFormUserControlBase
	{
		/// <summary>
		/// Fills the whole control; every row from AddRow goes on it, and MasterForm returns it.
		/// </summary>
		private readonly Panel _masterForm = new Panel { Dock = DockStyle.Fill };
		private readonly Label _changes = new Label { Width = 340 };

		public ExamplePanel(IInstrument instrument, ScalarPool scalars, ErrorProvider errorProvider)
		{
			int y = 10;
			TextBox lengthBox = new TextBox { Name = "link_Length_e", Width = 90 };
			AddRow("Length", ref y, lengthBox, new Label { Name = "link_Length_u", Width = 40 },
				new Label { Name = "link_Length_v", Width = 120 });
			AddRow("Length slider", ref y, new TrackBar { Name = "link_Length_t", Width = 330 });

			Label buttonValue = new Label { Width = 60 };
			Label buttonUnits = new Label { Width = 40 };
			// The value and units labels are handed to the button and also placed on the same row
			// right after it.
			AddRow("Length button", ref y,
				new ControlViewButton(ControlViewButton.ControlViewButtonType.ValueButton, buttonValue, buttonUnits)
				{
					Name = "link_Length_b",
					Width = 90,
				},
				buttonValue, buttonUnits);

			AddRow("Mode", ref y, new ComboBox { Name = "link_Mode_c", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 });
			// The radio texts follow the order of the Mode scalar's switch texts in Program, with
			// suffixes 0, 1 and 2.
			AddRow("", ref y, new RadioButton { Name = "link_Mode_0", Text = "Fast", Width = 70 },
				new RadioButton { Name = "link_Mode_1", Text = "Normal", Width = 80 },
				new RadioButton { Name = "link_Mode_2", Text = "Precise", Width = 80 });
			AddRow("", ref y, new CheckBox { Name = "link_AutoZero_c", Text = "Auto zero", Width = 120 });
			AddRow("Sample name", ref y, new TextBox { Name = "link_SampleName_e", Width = 200 });
			NumericUpDown repeats = new NumericUpDown { Name = "link_Repeats_n", Maximum = 20, Width = 60 };
			AddRow("Repeats", ref y, repeats);
			AddRow("", ref y, _changes);
			Controls.Add(_masterForm);

			AddControl(lengthBox);
			AddControl(repeats);

			// Called only after all rows, with their link_ names, are already on the master form.
			InitializePanelHelper(instrument, scalars, errorProvider);
			PanelHelper.HandleActiveControlTimeout = true;
			PanelHelper.ValueEnteredAfterTimeout += (sender, e) => _changes.Text = "Committed after 5 s: " + NameOf(e.ScalarId);
		}

		public override Panel MasterForm
		{
			get { return _masterForm; }
		}

		/// <summary>Called once for each scalar changed anywhere in the pool.</summary>
		protected override void OnScalarChanged(Guid scalarId)
		{
			// Shows only the latest change, overwriting any earlier message, and appends a note
			// while AnyErrors reports input errors.
			_changes.Text = "Changed: " + NameOf(scalarId) + (AnyErrors() ? " (input errors on the panel)" : "");
		}

		private static string NameOf(Guid scalarId)
		{
			ScalarDefinition definition = ScalarManager2.Instance.GetScalarDefinition(scalarId);
			// Falls back to the Guid's text when no definition is registered for the id.
			return definition != null ? definition.Name : scalarId.ToString();
		}

		/// <summary>Puts a caption and the controls on one line of the master form.</summary>
		private void AddRow(string caption, ref int y, params Control[] controls)
		{
			// The caption sits 3 pixels lower than the controls and ends before x = 105, so the
			// control columns start at 110.
			_masterForm.Controls.Add(new Label { Text = caption, Location = new Point(10, y + 3), Width = 95 });
			int x = 110;
			int height = 0;
			foreach (Control control in controls)
			{
				control.Location = new Point(x, y);
				_masterForm.Controls.Add(control);
				// For the Length row, the text box at x = 110 (width 90) moves x to 222 for the
				// units label, whose width of 40 moves x to 284 for the value label.
				x += control.Width + 22; // room for the error icon
				height = Math.Max(height, control.Height);
			}
			// A row is at least 23 pixels tall plus an 8-pixel gap, so rows of short controls move
			// y by 31, from 10 to 41 for the first row; y is passed by ref so the next call starts
			// below.
			y += Math.Max(height, 23) + 8;
		}
	}
}
