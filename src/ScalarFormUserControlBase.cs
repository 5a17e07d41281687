using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>Abstract base class that makes it easier to place scalars on a dialog</summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
	public class ScalarFormUserControlBase : UserControl
	{
		/// <summary>
		/// Created only when InitializePanelHelper gets an instrument; otherwise it stays null.
		/// </summary>
		private List<ILimitsPool> _limits;

		/// <summary>List of controls to enable/disable status when calling AnyErrors</summary>
		private readonly List<Control> _controls = new List<Control>();

		/// <summary>Required designer variable.</summary>
		private IContainer components = null;

		#region construction / destruction and dispose

		/// <summary>Initializes a new instance of this class</summary>
		public ScalarFormUserControlBase()
		{
			InitializeComponent();
		}

		/// <summary>Disconnects data links and message handlers</summary>
		protected virtual void Disconnect()
		{
			// ScalarPool is null if InitializePanelHelper never ran. Unsubscribing stops change
			// events from reaching a disposed control.
			if (ScalarPool != null)
			{
				ScalarPool.Events.OnChanged -= Scalars_Changed;
			}

			if (PanelHelper != null)
			{
				PanelHelper.Dispose();
				// Cleared so a second Disconnect does not dispose the same helper again.
				PanelHelper = null;
			}
		}

		#endregion constuctor and dispose

		#region Properties

		/// <summary>Gets or sets the scalar pool</summary>
		protected ScalarPool ScalarPool { get; set; }

		/// <summary>Gets the dialog helper.</summary>
		protected WinFormScalarFormControlHelper PanelHelper { get; private set; }

		/// <summary>Gets or sets the error provider. </summary>
		protected ErrorProvider ErrorProvider { get; set; }

		/// <summary>Gets the master form/dialog/panel what run by the tree view control</summary>
		public virtual Panel MasterForm
		{
			// Null makes InitializePanelHelper skip InitializeForm; derived classes override it to
			// supply their panel.
			get { return null; }
		}

		/// <summary>Gets or sets a value indicating whether any changes were made to the dialog</summary>
		//// <value>true if any changes</value>
		protected bool AnyChanges { get; set; }

		#endregion

		#region Methods

		/// <summary>Helps put dialog/scalar elements into a form</summary>
		/// <param name="instrumentIn">Instrument connected to the data</param>
		/// <param name="scalarPool">Scalar Pool</param>
		/// <param name="errorProvider">error provider</param>
		protected void InitializePanelHelper(IInstrument instrumentIn, ScalarPool scalarPool, ErrorProvider errorProvider)
		{
			AnyChanges = false;

			ScalarPool = scalarPool;
			// ScalarPool must not be null here. Each call adds another subscription, so calling
			// this twice runs the handler twice per change.
			ScalarPool.Events.OnChanged += Scalars_Changed;

			ErrorProvider = errorProvider;

			// Without an instrument there is no PanelHelper, no limits, and UpdateEnableStatus is
			// not called.
			if (instrumentIn != null)
			{

				_limits = new List<ILimitsPool>();

				IInstrumentDataSupport instSupport = instrumentIn as IInstrumentDataSupport;
				if (instSupport != null)
				{
					_limits.Add(instSupport.Limits);
				}

				IVariablesHandler variablesHandler = VariablesHandler;

				PanelHelper = new WinFormScalarFormControlHelper(ScalarPool, variablesHandler, variablesHandler.VariablePreferences, _limits, null, 0, this)
				{
					ErrorProvider = errorProvider,
				};

				// PanelHelper cannot be null right after construction, so the MasterForm test is
				// what decides this.
				if (PanelHelper != null && MasterForm != null)
				{
					PanelHelper.InitializeForm(MasterForm);
				}

				UpdateEnableStatus();
			}
		}

		/// <summary>The enabled status must be updated for derived classes </summary>
		protected virtual void UpdateEnableStatus()
		{
		}

		/// <summary>Adds control for error check on status change</summary>
		/// <param name="control"></param>
		protected void AddControl(Control control)
		{
			_controls.Add(control);
		}

		/// <summary>Check if any error is pressent</summary>
		/// <returns>Return true if any input field has an error</returns>
		protected bool AnyErrors()
		{
			bool anyErrors = false;

			foreach (Control control in _controls)
			{
				// Hidden or disabled controls are ignored, so a stale error on them does not
				// count. ErrorProvider must be set first.
				if (control.Visible && control.Enabled)
				{
					string text = ErrorProvider.GetError(control);

					if (!string.IsNullOrEmpty(text))
					{
						anyErrors = true;
						break;
					}
				}
			}

			return anyErrors;
		}

		#region Event Handlers

		/// <summary>Handles multiple events for scalar/variable changes</summary>
		/// <param name="sender">Scalar pool</param>
		/// <param name="e">Id and index of item that was set.</param>
		private void Scalars_Changed(object sender, MultipleEventArgs e)
		{
			//Provides threading protection - make sure to call OnScalarChanged from the GUI thread.
			if (InvokeRequired)
			{
				// BeginInvoke queues the call without waiting, so the raising thread continues
				// before the handlers run.
				BeginInvoke(new ScalarsChangedDelegate(OnScalarsChanged), sender, e);
			}
			else
			{
				OnScalarsChanged(sender, e);
			}

		}

		/// <summary>delegate for OnScalarsChanged</summary>
		/// <param name="sender">Scalar pool</param>
		/// <param name="e">Id and index of item that was set.</param>
		private delegate void ScalarsChangedDelegate(object sender, MultipleEventArgs e);

		/// <summary>handles multiple events for scalar/variable changes</summary>
		/// <param name="sender">Scalar pool</param>
		/// <param name="e">Id and index of item that was set.</param>
		protected virtual void OnScalarsChanged(object sender, MultipleEventArgs e)
		{
            ScalarPool scalarPool = sender as ScalarPool;
            // Events from any pool other than the current one are ignored.
            if (scalarPool != null && scalarPool == ScalarPool)
            {
                // All per-scalar handlers for one event run inside a single Transaction.On scope,
                // which ends even if a handler throws.
                using (Transaction.On(scalarPool))
                {
                    for (int i = 0; i < e.Count; i++)
                    {
                        Guid id = ScalarEventHelper.GetScalarIdFromEventArgs(e[i]);

                        // Entries without a scalar id are skipped and do not mark the dialog as
                        // changed.
                        if (id != Guid.Empty)
                        {                                          
                            OnScalarChanged(id); 
                            AnyChanges = true;                
                        }
                    }
                }
            }
		}

		/// <summary>handles a single scalar event</summary>
		/// <param name="scalarId">Id of the scalar</param>
		protected virtual void OnScalarChanged(Guid scalarId)
		{
		}

		#endregion
		
		/// <summary>the variable global access</summary>
		public static IVariablesApp VariablesApp
		{
			get
			{
				IVariablesApp appl = MainApp.App as IVariablesApp;
				CheckParameter.ForAsFailure(appl, "variablesApp");

				return appl;
			}
		}

		/// <summary>the variable global access</summary>
		public static IVariablesHandler VariablesHandler
		{
			get
			{
				IVariablesHandler variablesHandler = VariablesApp.VariablesHandler;
				CheckParameter.ForNull(variablesHandler, null);

				return variablesHandler;
			}
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>

		protected virtual void DisposeMain(bool disposing)
		{
			if (disposing)
			{
				// Disconnect runs only on explicit disposal, not on the finalizer path.
				Disconnect();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			// Designer components go first, then the pool and helper are disconnected, then the
			// base control is disposed.
			DisposeMain(disposing);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ScalarFormUserControlBase));
			this.SuspendLayout();
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Name = "ScalarFormUserControlBase";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
