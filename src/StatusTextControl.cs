/*
 * A WinForms control that shows a status label plus time-left and points-left panels bound to a
 * ScalarPool. After construction, InitializePanelHelper must be called. It subscribes to pool
 * changes, builds a WinFormScalarFormControlHelper over mainPanel, and applies the current display
 * mask. Pool change events are marshalled to the UI thread, and only changes to
 * StatusWhatToDisplay re-run the visibility logic. The status label can flash by toggling its
 * colours from an idle-scheduler callback every second. Disposing stops the flashing, unsubscribes
 * from the pool and disposes the helper.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.FormHelper
{
    public class StatusTextControl : UserControl
    {
        #region members

        private List<ILimitsPool> _limits;
        private WinFormScalarFormControlHelper _panelHelper;
        private ScalarPool _scalars;
        /// <summary>
        /// 0 means normal colours and 1 means highlighted. FlashText toggles it on each idle tick.
        /// </summary>
        private int _flashState;
        /// <summary>
        /// Guards StartFlashing so that repeated mask updates do not register the idle callback
        /// again.
        /// </summary>
        private bool _isFlashing;

        private IVariablesApp VariablesApp
        {
            get
            {
                var varsApp = MainApp.App as IVariablesApp;
                CalroVex.CommonComponents.General.CheckParameter.ForAsFailure(varsApp, "variablesApp");
                return varsApp;
            }
        }
        private IVariablesHandler VariablesHandler
        {
            get
            {
                var vh = VariablesApp.VariablesHandler;
                CalroVex.CommonComponents.General.CheckParameter.ForNull(vh);
                return vh;
            }
        }

        private System.ComponentModel.IContainer components = null;

        #endregion
        #region Delegates

        // this delegate is called whenever the status string changes.
        private delegate void ScalarsChangedDelegate(object sender, MultipleEventArgs e);

        #endregion
        #region ctors, dtors

        public StatusTextControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the control is used. Until it does, _scalars is null and
        /// ShowOrHideControls cannot read the mask.
        /// </summary>
        public void InitializePanelHelper(ScalarPool scalarsIn)
        {
            _scalars = scalarsIn;
            scalarsIn.Events.OnChanged += new EventHandler<MultipleEventArgs>(ScalarsChanged);
            _limits = new List<ILimitsPool>();

            // initialize helper - scalarIdentifier not used here.
            var varsHandler = VariablesHandler;
            // The ErrorProvider is set in the object initializer, so the helper already has it
            // when InitializeForm runs.
            _panelHelper = new WinFormScalarFormControlHelper(scalarsIn, varsHandler, varsHandler.VariablePreferences, _limits, null, 0, this) { ErrorProvider = errorProvider };

            if (_panelHelper != null)
            {
                _panelHelper.InitializeForm(mainPanel);
            }
            // update controls visibility depending on flags
            ShowOrHideControls();
        }
        protected virtual void DisposeMain(bool disposing)
        {
            if (disposing)
            {
                Disconnect();
            }
        }
        protected void Disconnect()
        {
            ClearFlashing();
            if (_scalars != null)
            {
                // Removing a new delegate instance works because delegate equality compares target
                // and method.
                _scalars.Events.OnChanged -= new EventHandler<MultipleEventArgs>(ScalarsChanged);
            }
            // dispose all child controls and called unregister function
            if (_panelHelper != null)
            {
                _panelHelper.Dispose();
                _panelHelper = null;
            }
        }

        #endregion

        #region scalar changed events


        // this event is fired when scalars change.
        private void ScalarsChanged(object sender, MultipleEventArgs e)
        {
            // check to see if need to use invoke
            if (InvokeRequired)
            {
                // BeginInvoke posts the call without waiting, so the thread raising the event is
                // not blocked. The handler runs later on the UI thread.
                BeginInvoke(new ScalarsChangedDelegate(OnScalarsChanged), new object[] { sender, e });
            }
            else
            {
                OnScalarsChanged(sender, e);
            }
        }
        private void OnScalarsChanged(object sender, MultipleEventArgs e)
        {
            // Events raised by any pool other than the stored one are ignored.
            ScalarPool scalarsIn = sender as ScalarPool;
            if (scalarsIn != null &&
                scalarsIn == _scalars)
            {
                // Each StatusWhatToDisplay entry in the batch re-runs ShowOrHideControls.
                for (int j = 0; j < e.Count; j++)
                {
                    Guid scalarId = ScalarEventHelper.GetScalarIdFromEventArgs(e[j]);
                    if (scalarId == ScalarIds.StatusWhatToDisplay)
                    {
                        // Adjust the visibility of the labels
                        ShowOrHideControls();
                    }
                }
            }
        }
        // this function shows or hides controls based on StatusWhatToDisplay off
        private void ShowOrHideControls()
        {
            //
            // This function changes the visibility of some or all of the field on the control depending on the status
            // display mask value.
            //

            // get status mask
            StatusControlDisplayItems displayMask = 0;
            // Stays false when the scalar is absent from every bucket, and then all visibility is
            // left unchanged.
            bool gotValue = false;
            // wrap the get of the value in a transaction, since this funtion
            // may be called outside a transaction as a result of an event.
            using (Transaction tran = Transaction.On(_scalars))
            {
                if (ScalarPresent(ScalarIds.StatusWhatToDisplay))
                {
                    gotValue = true;
                    displayMask = (StatusControlDisplayItems)_scalars[ScalarIds.StatusWhatToDisplay].GetInt();
                }
            }
            if (gotValue)
            {
                mainPanel.SuspendLayout();
                // show or hide based on display depending on flags in mask
                Link_StatusText1_E.Visible = (displayMask & StatusControlDisplayItems.Text1) != 0;
                // The TimeLeft flag drives both the panel and its progress bar, and PointsLeft
                // does the same for its pair.
                timeLeftPanel.Visible = Link_StatusTimeTaken_P.Visible = (displayMask & StatusControlDisplayItems.TimeLeft) != 0;
                pointsLeftPanel.Visible = Link_StatusPointNumber_P.Visible = (displayMask & StatusControlDisplayItems.PointsLeft) != 0;
                // Flashing starts only when FlashText1 and Text1 are both set. With FlashText1 set
                // but Text1 clear, neither branch runs, so the current flashing state is kept.
                if ((displayMask & StatusControlDisplayItems.FlashText1) != 0)
                {
                    if ((displayMask & StatusControlDisplayItems.Text1) != 0)
                    {
                        // start flashing or update the flashing value
                        StartFlashing();
                    }
                }
                else
                {
                    ClearFlashing();
                }
                mainPanel.ResumeLayout();
            }
        }
        /// <summary>
        /// The idle callback is registered with a one-second TimeSpan. The ClearFlashing call first
        /// removes any earlier registration of ApplicationIdle.
        /// </summary>
        private void StartFlashing()
        {
            if (!_isFlashing)
            {
                ClearFlashing();
                _flashState = 0;
                MainApp.App.IdleScheduler.AddClientForIdleProcessing(5, new TimeSpan(0, 0, 1), this.ApplicationIdle);
                _isFlashing = true;
            }
        }
        /// <summary>
        /// The callback is removed even when not flashing. Colours and state are reset only if
        /// flashing was active.
        /// </summary>
        private void ClearFlashing()
        {
            // need to cancel flashing
            MainApp.App.IdleScheduler.RemoveClientForIdleProcessing(this.ApplicationIdle);
            if (_isFlashing)
            {
                ShowTextNormal();
                _isFlashing = false;
                _flashState = 0;
            }
        }
        private void ApplicationIdle(object sender, EventArgs e)
        {
            FlashText();
        }
        /// <summary>
        /// Alternates on each tick, e.g. 0 becomes highlighted and 1, then the next tick gives
        /// normal and 0.
        /// </summary>
        private void FlashText()
        {
            if (_flashState == 0)
            {
                _flashState = 1;
                ShowTextHighlighted();
            }
            else
            {
                _flashState = 0;
                ShowTextNormal();
            }
        }
        private void ShowTextNormal()
        {
            Link_StatusText1_E.ForeColor = SystemColors.ControlText;
            Link_StatusText1_E.BackColor = SystemColors.Window;
        }
        private void ShowTextHighlighted()
        {
            Link_StatusText1_E.ForeColor = SystemColors.HighlightText;
            Link_StatusText1_E.BackColor = SystemColors.Highlight;
        }
        /// <summary>
        /// Checks MainBucket first, then every bucket enumerated from the pool, and stops at the
        /// first hit.
        /// </summary>
        private bool ScalarPresent(Guid id)
        {
            bool found = false;
            if (_scalars.MainBucket.Contains(id))
            {
                found = true;
            }
            else
            {
                foreach (ScalarBucket bucket in _scalars)
                {
                    if (bucket.Contains(id))
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }


        #endregion

        #region control event handlers
        /// <summary>
        /// Disposes the designer components before DisposeMain disconnects from the pool and the
        /// scheduler. DisposeMain is virtual so subclasses can extend the teardown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            this.DisposeMain(disposing);
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusTextControl));
            this.Link_StatusText1_E = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.mainPanel = new System.Windows.Forms.TableLayoutPanel();
            this.Link_StatusTimeTaken_P = new System.Windows.Forms.ProgressBar();
            this.Link_StatusPointNumber_P = new System.Windows.Forms.ProgressBar();
            this.timeLeftPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.Link_StatusTimeLeft_E = new System.Windows.Forms.Label();
            this.Link_StatusTimeLeft_U = new System.Windows.Forms.Label();
            this.pointsLeftPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.Link_StatusPointsLeft_E = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.mainPanel.SuspendLayout();
            this.timeLeftPanel.SuspendLayout();
            this.pointsLeftPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // Link_StatusText1_E
            // 
            resources.ApplyResources(this.Link_StatusText1_E, "Link_StatusText1_E");
            this.Link_StatusText1_E.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Link_StatusText1_E.Name = "Link_StatusText1_E";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // mainPanel
            // 
            resources.ApplyResources(this.mainPanel, "mainPanel");
            this.mainPanel.Controls.Add(this.Link_StatusTimeTaken_P, 0, 2);
            this.mainPanel.Controls.Add(this.Link_StatusPointNumber_P, 0, 4);
            this.mainPanel.Controls.Add(this.Link_StatusText1_E, 0, 0);
            this.mainPanel.Controls.Add(this.timeLeftPanel, 0, 1);
            this.mainPanel.Controls.Add(this.pointsLeftPanel, 0, 3);
            this.mainPanel.Name = "mainPanel";
            // 
            // Link_StatusTimeTaken_P
            // 
            resources.ApplyResources(this.Link_StatusTimeTaken_P, "Link_StatusTimeTaken_P");
            this.Link_StatusTimeTaken_P.Name = "Link_StatusTimeTaken_P";
            // 
            // Link_StatusPointNumber_P
            // 
            resources.ApplyResources(this.Link_StatusPointNumber_P, "Link_StatusPointNumber_P");
            this.Link_StatusPointNumber_P.Name = "Link_StatusPointNumber_P";
            // 
            // timeLeftPanel
            // 
            resources.ApplyResources(this.timeLeftPanel, "timeLeftPanel");
            this.timeLeftPanel.Controls.Add(this.label4);
            this.timeLeftPanel.Controls.Add(this.Link_StatusTimeLeft_E);
            this.timeLeftPanel.Controls.Add(this.Link_StatusTimeLeft_U);
            this.timeLeftPanel.Name = "timeLeftPanel";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label4.Name = "label4";
            // 
            // Link_StatusTimeLeft_E
            // 
            resources.ApplyResources(this.Link_StatusTimeLeft_E, "Link_StatusTimeLeft_E");
            this.Link_StatusTimeLeft_E.Name = "Link_StatusTimeLeft_E";
            // 
            // Link_StatusTimeLeft_U
            // 
            resources.ApplyResources(this.Link_StatusTimeLeft_U, "Link_StatusTimeLeft_U");
            this.Link_StatusTimeLeft_U.Name = "Link_StatusTimeLeft_U";
            // 
            // pointsLeftPanel
            // 
            resources.ApplyResources(this.pointsLeftPanel, "pointsLeftPanel");
            this.pointsLeftPanel.Controls.Add(this.label1);
            this.pointsLeftPanel.Controls.Add(this.Link_StatusPointsLeft_E);
            this.pointsLeftPanel.Name = "pointsLeftPanel";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // Link_StatusPointsLeft_E
            // 
            resources.ApplyResources(this.Link_StatusPointsLeft_E, "Link_StatusPointsLeft_E");
            this.Link_StatusPointsLeft_E.Name = "Link_StatusPointsLeft_E";
            // 
            // StatusTextControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.mainPanel);
            this.Name = "StatusTextControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.timeLeftPanel.ResumeLayout(false);
            this.timeLeftPanel.PerformLayout();
            this.pointsLeftPanel.ResumeLayout(false);
            this.pointsLeftPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The only label whose colours flash, and its visibility follows the Text1 flag.
        /// </summary>
        private Label Link_StatusText1_E;
        private ErrorProvider errorProvider;
        private TableLayoutPanel mainPanel;
        private FlowLayoutPanel timeLeftPanel;
        private Label label4;
        private Label Link_StatusTimeLeft_E;
        private Label Link_StatusTimeLeft_U;
        private FlowLayoutPanel pointsLeftPanel;
        private Label label1;
        private Label Link_StatusPointsLeft_E;
        private ProgressBar Link_StatusPointNumber_P;
        private ProgressBar Link_StatusTimeTaken_P;
    }
}
