using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CalroVex.CommonComponents.FormHelper.Tests
{
    /// <summary>Plays the host's part for a test: application services, variables, scalars in a pool, limits.</summary>
    internal sealed class TestHost : IDisposable
    {
        public readonly VariablesHandler Variables = new VariablesHandler();
        public readonly ScalarPool Pool;
        public readonly LimitsPool Limits = new LimitsPool();
        public readonly ErrorProvider ErrorProvider = new ErrorProvider();
        public readonly Form Form = new Form();
        public readonly MainApplication App;

        public TestHost(ScalarPool pool = null)
        {
            App = new MainApplication { VariablesHandler = Variables };
            // This is a static, so the latest host's application replaces any earlier one. Tests
            // in this assembly run one at a time.
            MainApp.App = App;
            Pool = pool ?? new ScalarPool();
        }

        /// <summary>The same id for the same name, so tests can register again what another test registered.</summary>
        public static Guid IdOf(string name)
        {
            // MD5 gives exactly 16 bytes, the size a Guid takes, so the same name always maps to
            // the same id.
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
        }

        /// <summary>A length stored in mm, also shown in inches.</summary>
        public static Variable LengthVariable(string name = "Length")
        {
            var variable = new Variable(IdOf("var" + name), name, "mm") { Precision = 2 };
            // The factor converts mm to inches, so 50.8 mm shows as 2 in and "2 in" parses back to
            // 50.8 mm.
            variable.AddAlternativeUnit(new AlternativeUnit("in", 1 / 25.4));
            return VariablesManager.Instance.Register(variable);
        }

        public static Variable Register(Variable variable)
        {
            return VariablesManager.Instance.Register(variable);
        }

        public Scalar AddScalar(string name, ValueStorageType type, Variable variable = null, string defaultValue = null,
            bool ranged = false, bool isList = false)
        {
            // A ranged scalar gets its own id derived from its name, for use with the limits pool.
            // An unranged scalar gets Guid.Empty.
            Guid rangeId = ranged ? IdOf("range" + name) : Guid.Empty;
            ScalarManager2.Instance.Register(new ScalarDefinition(IdOf(name), name, type, variable?.Id ?? Guid.Empty,
                defaultValue, rangeId, isList: isList));
            return Pool.Add(IdOf(name));
        }

        /// <summary>Binds the panel the way a host does, shown on a form; returns the helper and the binding errors.</summary>
        public WinFormScalarFormControlHelper Bind(Panel panel, out string errors, IScalarsEditable editable = null)
        {
            Form.Controls.Add(panel);
            Form.Show();
            var helper = new WinFormScalarFormControlHelper(Pool, Variables, Variables.VariablePreferences,
                new List<ILimitsPool> { Limits }, editable, 0, panel) { ErrorProvider = ErrorProvider };
            errors = helper.InitializeForm(panel);
            return helper;
        }

        /// <summary>Pumps messages until the condition holds or the time is up.</summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                // Sleeps between pumps so the loop does not spin at full speed.
                Thread.Sleep(10);
            }
            // Checked once more so a condition that became true during the last pump still returns
            // true.
            return condition();
        }

        public void Dispose()
        {
            // Disposing the form also disposes the panels bound to it. The ErrorProvider is not a
            // control and needs its own call.
            Form.Dispose();
            ErrorProvider.Dispose();
        }
    }
}
