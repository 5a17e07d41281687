/*
 * Starts the example by setting up the application services, creating the scalar pool and the
 * instrument, and registering every scalar and variable. It then runs one window that holds a
 * scalar panel, a status panel and a scalar list over the same pool. The instrument subscribes to
 * pool changes in its constructor, before any scalar exists. The static ModeId, LengthRange and
 * RepeatsRange Guids tie the parts together: Program gives them to scalar definitions, and the
 * instrument watches or sets them, narrowing the Length limit while Mode is 2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CalroVex.CommonComponents.FormHelper.ScalarView;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.FormHelper.Example
{
	/// <summary>
	/// Plays the host application's part: the application services, the scalars with their variables, an
	/// instrument with limits, and one window with a scalar panel, the status panel and the scalar list.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// New on each run; the Mode scalar is registered with it so the instrument can recognise
		/// that scalar's change events.
		/// </summary>
		public static readonly Guid ModeId = Guid.NewGuid();

		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();

			VariablesHandler variablesHandler = new VariablesHandler();
			MainApplication app = new MainApplication { VariablesHandler = variablesHandler };
			// Set before any scalar or control is created.
			MainApp.App = app;

			ResultsScalars scalars = new ResultsScalars();
			ExampleInstrument instrument = new ExampleInstrument(scalars);
			DefineScalars(scalars);

			using (Form form = CreateMainForm(instrument, scalars, variablesHandler))
			{
				app.MainForm = form;
				Application.Run(form);
			}
		}

		/// <summary>The scalars an application would have: settings, status, a user scalar and a result.</summary>
		private static void DefineScalars(ResultsScalars scalars)
		{
			ScalarBucket main = scalars.MainBucket;

			Variable length = Define("Length", "mm", 2);
			length.AddAlternativeUnit(new AlternativeUnit("cm", 0.1));
			// 1 / 25.4 is floating-point division, since 25.4 is a double literal.
			length.AddAlternativeUnit(new AlternativeUnit("in", 1 / 25.4));
			// Length links to LengthRange, whose limits the instrument sets and later changes.
			Add(main, "Length", ValueStorageType.Double, length, "25", ExampleInstrument.LengthRange);

			Variable mode = Define("Mode");
			mode.SwitchTexts = new[] { "Fast", "Normal", "Precise" };
			// Stored as an int; the default is 1, and the instrument narrows Length when it holds
			// 2.
			Add(main, "Mode", ValueStorageType.Int, mode, "1", id: ModeId);

			Add(main, "AutoZero", ValueStorageType.Bool, Define("Auto zero"), "true");
			Add(main, "SampleName", ValueStorageType.String, Define("Sample name"), "Sample 1");
			Add(main, "Repeats", ValueStorageType.Int, Define("Repeats", "", 0), "3", ExampleInstrument.RepeatsRange);

			// A list scalar with no default, filled with 10.5, 11.5 and 12.5 at indexes 0 to 2.
			Scalar readings = Add(main, "Readings", ValueStorageType.Double, Define("Reading", "mm", 2), null, isList: true);
			for (int i = 0; i < 3; i++)
			{
				readings.SetValue(i, 10.5 + i);
			}

			// The status panel's scalars; the bars are [value, maximum]
			Add(main, "StatusText1", ValueStorageType.String, Define("Status"), "Measuring");
			// Index 1 holds the bar's maximum, giving 40 of 100 here and 3 of 10 on the next line.
			Add(main, "StatusTimeTaken", ValueStorageType.Int, Define("Time taken", "s", 0), "40").SetValue(1, 100);
			Add(main, "StatusPointNumber", ValueStorageType.Int, Define("Point", "", 0), "3").SetValue(1, 10);
			Add(main, "StatusTimeLeft", ValueStorageType.Double, Define("Time left", "s", 1), "60");
			Add(main, "StatusPointsLeft", ValueStorageType.Int, Define("Points left", "", 0), "7");
			// The default is the combined display flags written as an integer string, and the
			// scalar takes the predefined ScalarIds id instead of a new one.
			Add(main, "StatusWhatToDisplay", ValueStorageType.Int, Define("What to display", "", 0),
				((int)(StatusControlDisplayItems.Text1 | StatusControlDisplayItems.TimeLeft | StatusControlDisplayItems.PointsLeft)).ToString(),
				id: ScalarIds.StatusWhatToDisplay);

			scalars.AddUserScalar("Factor", "1.5", true);
			// PeakHeight goes into the bucket that AddBucket returns for the results zone, not
			// into the main bucket.
			Add(scalars.AddBucket(ResultsScalars.ResultsZone), "PeakHeight", ValueStorageType.Double, Define("Peak height", "mm", 3), "3.25");
		}

		private static Variable Define(string name, string units = "", int precision = 3)
		{
			// Precision defaults to 3 decimals and units to none; callers keep the variable that
			// Register returns.
			return VariablesManager.Instance.Register(new Variable(Guid.NewGuid(), name, units) { Precision = precision });
		}

		private static Scalar Add(ScalarBucket bucket, string name, ValueStorageType type, Variable variable, string defaultValue,
			Guid rangeId = default(Guid), bool isList = false, Guid id = default(Guid))
		{
			// An empty id, the default, gets a new Guid, while a given id such as ModeId is kept
			// so other code can find the scalar. The range id is passed on unchanged.
			ScalarDefinition definition = ScalarManager2.Instance.Register(new ScalarDefinition(id == Guid.Empty ? Guid.NewGuid() : id,
				name, type, variable.Id, defaultValue, rangeId, isList: isList));
			// Returns the scalar added to the bucket, so callers can chain SetValue on it.
			return bucket.Add(definition.Id);
		}

		private static Form CreateMainForm(ExampleInstrument instrument, ResultsScalars scalars, VariablesHandler variablesHandler)
		{
			Form form = new Form
			{
				Text = "FormHelper example",
				ClientSize = new Size(830, 480),
				StartPosition = FormStartPosition.CenterScreen,
			};
			ErrorProvider errorProvider = new ErrorProvider { ContainerControl = form };
			// The provider is not among the form's controls, so it is disposed together with the
			// form here.
			form.Disposed += (sender, e) => errorProvider.Dispose();

			ExamplePanel panel = new ExamplePanel(instrument, scalars, errorProvider)
			{
				Location = new Point(10, 10),
				Size = new Size(470, 320),
			};

			StatusTextControl status = new StatusTextControl
			{
				Location = new Point(10, 340),
				Size = new Size(470, 130),
			};
			status.InitializePanelHelper(scalars);

			// Anchored on all sides, the list stretches with the window; its Limits list holds the
			// instrument's pool, which is where the instrument changes the ranges.
			ResultsScalarListView list = new ResultsScalarListView
			{
				Location = new Point(490, 10),
				Size = new Size(330, 460),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
				VariablesHandler = variablesHandler,
				Preferences = variablesHandler.VariablePreferences,
				Limits = new List<ILimitsPool> { instrument.Limits },
				AllowEditingAllColumns = true,
				CommandsEnabled = true,
			};
			list.InitializeControl();
			list.Scalars = scalars;

			form.Controls.Add(panel);
			form.Controls.Add(status);
			form.Controls.Add(list);
			return form;
		}
	}

	/// <summary>The instrument: it supplies the limits, and narrows the length range in the Precise mode.</summary>
	internal sealed class ExampleInstrument : IInstrument, IInstrumentDataSupport
	{
		public static readonly Guid LengthRange = Guid.NewGuid();
		public static readonly Guid RepeatsRange = Guid.NewGuid();

		private readonly LimitsPool _limits = new LimitsPool();
		private readonly ScalarPool _scalars;

		public ExampleInstrument(ScalarPool scalars)
		{
			_scalars = scalars;
			// Subscribes in the constructor, which Main calls before DefineScalars.
			_scalars.Events.OnChanged += Scalars_Changed;
			// Starting limits are Length 0 to 100 and Repeats 1 to 10.
			_limits.SetRange(LengthRange, 0, 100);
			_limits.SetRange(RepeatsRange, 1, 10);
		}

		public ILimitsPool Limits
		{
			get { return _limits; }
		}

		private void Scalars_Changed(object sender, MultipleEventArgs e)
		{
			// Checks each event in the batch and ignores other scalars' events; several Mode
			// events in one batch simply set the range again.
			for (int i = 0; i < e.Count; i++)
			{
				if (ScalarEventHelper.GetScalarIdFromEventArgs(e[i]) == Program.ModeId)
				{
					// Reads the current Mode value rather than the event's: 2 gives Length 0 to
					// 50, and any other value, such as 0 or 1, restores 0 to 100.
					_limits.SetRange(LengthRange, 0, _scalars[Program.ModeId].GetInt() == 2 ? 50 : 100);
				}
			}
		}
	}
}
