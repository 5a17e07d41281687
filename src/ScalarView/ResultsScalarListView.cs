/*
 * A list view of scalars that, when its Scalars object is a ResultsScalars, lets the user add,
 * rename, edit, remove, clear, save and load user scalars. Requests arrive from its own context
 * menu or from host menus through TweakMenuItem and HandleCmd. Edits finished in the grid come
 * back through OnEditCompleted, which creates a scalar from the prompt row or renames or updates
 * an existing one. Remove, RemoveAll and load run inside a Transaction and a SaveForUndo snapshot,
 * and add a record to the owning document's log when SupportUndoAndLog is set. Each dialog or
 * message box is bracketed by OnModalFormShown and OnModalFormClosed, so IsModalFormShown reports
 * whether one is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalroVex.CommonComponents.FormHelper.Properties;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.LightlistView;
using CalroVex.Utils;
using static CalroVex.Utils.MainApp;

namespace CalroVex.CommonComponents.FormHelper.ScalarView
{
    public partial class ResultsScalarListView : ScalarListView
    {
        #region Data

        /// <summary>
        /// Value given to a scalar created from the prompt row; it is passed on as text through
        /// ToString, which formats with the current culture.
        /// </summary>
        const double _defaultValue = 1.0;

        /// <summary>
        /// Incremented before each dialog or message box and decremented after it; IsModalFormShown
        /// reads it.
        /// </summary>
        int _activeModalFormCount = 0;
        /// <summary>
        /// Lets DisposeMain run its unhooking and base disposal only once.
        /// </summary>
        bool _alreadyDisposed = false;

        #endregion

        #region Properties

        /// <summary>
        /// Null when Scalars is not a ResultsScalars; CanAdd, CanRemove, CanRemoveAll, CanSave and
        /// CanLoad all return false in that case.
        /// </summary>
        ResultsScalars ResultsScalars { get => Scalars as ResultsScalars; }

        bool CanAdd 
        { 
            get 
            { 
                return ResultsScalars != null;
            } 
        }

        bool CanEditValue
        {
            get
            {
                // Needs no ResultsScalars, only value editing allowed and a scalar row selected.
                return AllowEditingValueColumn && SelectedRowObject() is ScalarWrapper;
            }
        }

        bool CanRemove
        {
            get
            {
                // False unless the selected row is a scalar whose Id is in UserScalars, so other
                // listed scalars cannot be removed through the host command.
                bool ret = false;
                if (ResultsScalars != null)
                {
                    ScalarWrapper wrapper = SelectedRowObject() as ScalarWrapper;
                    if (wrapper != null)
                        ret = ResultsScalars.UserScalars.Contains(wrapper.Scalar.Id);
                }
                return ret;
            }
        }

        bool CanRemoveAll
        {
            get
            {
                // Same test as CanSave: at least one user scalar must exist.
                return ResultsScalars != null && ResultsScalars.UserScalars.Count > 0;
            }
        }

        bool CanSave
        {
            get
            {
                return ResultsScalars != null && ResultsScalars.UserScalars.Count > 0;
            }
        }

        bool CanLoad
        { 
            get
            {
                return ResultsScalars != null;
            }
        }

        public bool IsModalFormShown { get => _activeModalFormCount > 0; }

        /// <summary>
        /// Only decides whether log records are written; the SaveForUndo snapshot is taken either
        /// way.
        /// </summary>
        public bool SupportUndoAndLog { get; set; }

        /// <summary>
        /// When false, TweakMenuItem disables all six user scalar commands whatever the Can* values
        /// say; HandleCmd does not read it.
        /// </summary>
        public bool CommandsEnabled { get; set; }

        #endregion

        #region Constructor

        public ResultsScalarListView()
        {
            DisplayCategories = true;
            SuppressUnitColumn = true;
            DisableSort = true;
            // Derived from DisableSort so both stay consistent; headers are then never sortable.
            ColumnsSortable = !DisableSort;
            ShowHeadersEvenIfEmpty = true;
            RefillWhenVisibilityChanges = true;

            InitializeComponent();

            // Assigned after InitializeComponent, which creates the strip.
            ContextMenuStrip = contextMenuStrip1;

            // Both handlers are removed again in DisposeMain.
            EditCompleted += OnEditCompleted;
            RequestDeleteRow += OnRequestDeleteRow;
        }

        #endregion

        #region Methods - Public

        /// <summary>
        /// Sets Enabled on the six UserScalars commands and returns true for them; any other
        /// command is left untouched and false tells the caller it belongs elsewhere.
        /// </summary>
        public bool TweakMenuItem(MenuItemWrapper mi)
        {
            bool ret = true;
            switch(mi.MenuCmd)
            {
                case "UserScalarsAdd": mi.Enabled = CommandsEnabled ? CanAdd : false; break;
                case "UserScalarsEditValue": mi.Enabled = CommandsEnabled ? CanEditValue : false; break;
                case "UserScalarsRemove": mi.Enabled = CommandsEnabled ? CanRemove : false; break;
                case "UserScalarsRemoveAll": mi.Enabled = CommandsEnabled ? CanRemoveAll : false; break;
                case "UserScalarsSave": mi.Enabled = CommandsEnabled ? CanSave : false; break;
                case "UserScalarsLoad": mi.Enabled = CommandsEnabled ? CanLoad : false; break;
                default: ret = false; break;
            }
            return ret;
        }


        /// <summary>
        /// Runs the action without rechecking the Can* properties, so a command must already be
        /// disabled by TweakMenuItem when it does not apply.
        /// </summary>
        public bool HandleCmd(MenuItemWrapper mi)
        {
            bool ret = true;
            switch (mi.MenuCmd)
            {
                case "UserScalarsAdd": AddNew(); break;
                case "UserScalarsEditValue": EditValue(); break;
                case "UserScalarsRemove": Remove(); break;
                case "UserScalarsRemoveAll": RemoveAll(); break;
                case "UserScalarsSave": SaveSpecialScalars(); break;
                case "UserScalarsLoad": LoadSpecialScalars(); break;
                default: ret = false; break;
            }
            return ret;
        }

        #endregion

        #region Methods - Private

        /// <summary>
        /// Shows a warning for the two failure results and returns the result unchanged, which lets
        /// OnEditCompleted drop the old scalar only when the result is Added.
        /// </summary>
        ResultsScalars.AddUserScalarResult AddUserScalar(string scalarName, string scalarValue)
        {
            ResultsScalars.AddUserScalarResult result = ResultsScalars.AddUserScalar(scalarName, scalarValue, true);
            if (result == ResultsScalars.AddUserScalarResult.FailedToCreateScalar)
            {
                string msg = Resources.FailedToCreateScalarText;

                OnModalFormShown();
                TAMessageBox.Show(App.MainForm, Resources.FailedToCreateScalarTitle,
                                  msg, MessageBoxButtons.OK, MessageBoxIcon.Warning, "");
                OnModalFormClosed();
            }
            else if (result == ResultsScalars.AddUserScalarResult.ScalarAlreadyExists)
            {
                OnModalFormShown();
                TAMessageBox.Show(App.MainForm, Resources.FailedToCreateScalarTitle,
                                  Resources.ScalarAlreadyExists, 
                                  MessageBoxButtons.OK, MessageBoxIcon.Warning, "");
                OnModalFormClosed();
            }
            return result;
        }

        /// <summary>
        /// Does nothing when no scalar row is selected or the scalar is not a user scalar.
        /// </summary>
        void Remove()
        {
            ScalarWrapper wrapper = SelectedRowObject() as ScalarWrapper;
            if (wrapper != null)
            {
                Scalar scalar = wrapper.Scalar;
                if (ResultsScalars.UserScalars.Contains(scalar.Id))
                {
                    using (Transaction t = Transaction.On(ResultsScalars))
                    {
                        using (SaveForUndo())
                        {
                            // Built before the removal because GetDescriptor looks the scalar up
                            // in UserScalars and would no longer find it afterwards.
                            string objDesc = string.Format(Resources.ResultsLogUserScalarDelete, GetDescriptor(scalar.Id));
                            ResultsScalars.UserScalars.Remove(scalar.Id);
                            if (SupportUndoAndLog)
                                AddLogRecord(NotificationNumber.UserScalarDelete, objDesc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does not check for an empty list or a null ResultsScalars; it clears and logs
        /// regardless.
        /// </summary>
        void RemoveAll()
        {
            using (Transaction t = Transaction.On(ResultsScalars))
            {
                using (SaveForUndo())
                {
                    ResultsScalars.UserScalars.Clear();
                    string objDesc = Resources.ResultsLogUserScalarDeleteAll;
                    if (SupportUndoAndLog)
                        AddLogRecord(NotificationNumber.UserScalarDeleteAll, objDesc);
                }
            }
        }

        /// <summary>
        /// Creates the documents Scalars folder when missing so the dialog opens there.
        /// </summary>
        void SaveSpecialScalars()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = App.Prefs.GetDocumentsPath("Scalars");
            if (!Directory.Exists(saveFileDialog.InitialDirectory))
                Directory.CreateDirectory(saveFileDialog.InitialDirectory);

            saveFileDialog.Filter = Resources.ScalarsFilter;
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.RestoreDirectory = true;

            OnModalFormShown();
            DialogResult result;
            try
            {
                result = saveFileDialog.ShowDialog();
            }
            finally
            {
                // In finally so the modal count stays balanced even if ShowDialog throws.
                OnModalFormClosed();
            }

            // A cancelled dialog leaves everything unchanged.
            if (result == DialogResult.OK)
            {
                try
                {
                    ResultsScalars.SaveSpecialScalars(saveFileDialog.FileName);
                }
                catch (Exception exc)
                {
                    OnModalFormShown();
                    TAMessageBox.Show(App.MainForm, Resources.UserScalarsSaveFail, exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning, "");
                    OnModalFormClosed();
                }
            }
        }

        void LoadSpecialScalars()
        {
            OpenFileDialog open = new OpenFileDialog();
            open.InitialDirectory = App.Prefs.GetDocumentsPath("Scalars");
            if (!Directory.Exists(open.InitialDirectory))
                Directory.CreateDirectory(open.InitialDirectory);

            open.Filter = Resources.ScalarsFilter;
            open.FilterIndex = 0;
            open.RestoreDirectory = true;

            OnModalFormShown();
            DialogResult result;
            try
            {
                result = open.ShowDialog();
            }
            finally
            {
                OnModalFormClosed();
            }

            if (result == DialogResult.OK)
            {
                try
                {
                    // An exception leaves both using blocks before the catch, so transaction and
                    // snapshot are closed before the message box appears.
                    using (Transaction t = Transaction.On(Scalars))
                    {
                        using (SaveForUndo())
                        {
                            bool notifyLoadError = false;
                            ResultsScalars.LoadSpecialScalars(open.FileName, notifyLoadError);
                            // The log text carries the full path chosen in the dialog.
                            string objDesc = string.Format(Resources.ResultsLogUserScalarLoad, open.FileName);
                            if (SupportUndoAndLog)
                                AddLogRecord(NotificationNumber.UserScalarLoad, objDesc);
                        }
                    }
                }
                catch (Exception exc)
                {
                    OnModalFormShown();
                    TAMessageBox.Show(App.MainForm, Resources.UserScalarsLoadFail, exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning, "");
                    OnModalFormClosed();
                }
            }
        }

        void OnModalFormShown()
        {
            _activeModalFormCount++;
        }

        void OnModalFormClosed()
        {
            // Clamped so an unmatched close cannot make the count negative.
            if (_activeModalFormCount > 0)
                _activeModalFormCount--;
        }

        #endregion

        #region Methods - Private to HostsMenus

        /// <summary>
        /// Finds the document through the owner: a ResultsZone gives its file's Doc and its name, a
        /// ResultsFile gives its Doc with an empty zone name, any other owner logs nothing. The
        /// document is cast directly to IHasResultsLog, which throws InvalidCastException if it
        /// does not implement it.
        /// </summary>
        void AddLogRecord(ushort messageId, string message)
        {
            ResultsZone zone = ResultsScalars.Owner as ResultsZone;
            string zoneName = zone != null ? zone.Name : string.Empty;
            IResultsDoc doc = zone != null ? zone.File.Doc : (ResultsScalars.Owner as ResultsFile)?.Doc;
            if (doc != null)
                ((IHasResultsLog)doc).AddResultsLogRecord((byte)1, messageId, message, zoneName);
        }

        /// <summary>
        /// Returns the name, then the value when withValue is set, then the units in brackets. For
        /// a scalar Gain of 2.5 in dB this gives "Gain 2.5 (dB)"; Remove passes no value and gets
        /// "Gain (dB)".
        /// </summary>
        string GetDescriptor(Guid scalarId, bool withValue = false)
        {
            Scalar scalar = ResultsScalars.UserScalars[scalarId];
            string desc = scalar.DisplayableName;
            if (withValue)
            {
                string val = "";
                if (scalar.IsNumeric)
                {
                    // A registered variable formats the number with this view's Preferences;
                    // otherwise a displayable scalar is formatted by storage type, other storage
                    // types give the text ERROR, and a non-displayable one leaves val empty,
                    // giving "Gain  (dB)".
                    IVariableDisplay variable = VariablesManager.Instance.FindVariable(scalar.VariableId);
                    if (variable != null)
                        val = variable.Format(scalar.GetDouble(), Preferences, null, false, 0, false);
                    else if (scalar.IsDisplayable)
                    {
                        switch (scalar.StorageType)
                        {
                            case ValueStorageType.Double:
                                val = scalar.GetDouble().ToString();
                                break;
                            case ValueStorageType.Int32:
                                val = scalar.ToString();
                                break;
                            default:
                                val = "ERROR";
                                break;
                        }
                    }
                }
                else
                    val = scalar.GetString();

                desc += " " + val;
            }

            if (!String.IsNullOrEmpty(scalar.DisplayableUnits))
                desc += " (" + scalar.DisplayableUnits + ")";

            return desc;
        }

        #endregion

        #region Methods - Private to ListView

        /// <summary>
        /// Selects column 0 of the last row, the prompt row added at the end, and refreshes before
        /// starting the edit; the typed name reaches OnEditCompleted on a row without a
        /// ScalarWrapper, which creates the scalar.
        /// </summary>
        void AddNew()
        {
            CellSelected = new Point(0, LightData.Count - 1);
            RefreshSpreadsheet();
            StartEdit(true);
        }

        void EditValue()
        {
            // Column 1 holds the value, so editing starts on the value cell of the selected row.
            CellSelected = new Point(1, LightData.IndexOf(SelectedRowObject()));
            StartEdit(false);
        }

        #endregion

        #region Methods - Public

        /// <summary>
        /// Compares names exactly and case-sensitively; with several matches the last one stays
        /// selected, with none the selection is unchanged.
        /// </summary>
        public void HighlightName(string name)
        {
            foreach (object item in LightData)
            {
                if (item is ScalarWrapper wrapper && wrapper.GetName() == name)
                {
                    CellSelected = new Point(0, LightData.IndexOf(item));
                }
            }
        }

        public List<ScalarWrapper> GetScalars()
        {
            // Only ScalarWrapper rows, so the prompt row and other row objects are left out.
            return LightData.OfType<ScalarWrapper>().ToList();
        }

        #endregion

        #region Methods - Events

        void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // When value editing is not allowed the menu does not open at all.
            if (!AllowEditingValueColumn)
                e.Cancel = true;
            else
            {
                saveToolStripMenuItem.Enabled = CanSave;
                loadToolStripMenuItem.Enabled = CanLoad;
                // Edit and Remove only need a scalar row here, unlike CanRemove; Remove itself
                // then ignores scalars that are not user scalars.
                ScalarWrapper wrapper = SelectedRowObject() as ScalarWrapper;
                editValueToolStripMenuItem.Enabled = wrapper != null;
                removeToolStripMenuItem.Enabled = wrapper != null;
                // Uses the row count, not the user scalar count that CanRemoveAll checks.
                removeAllToolStripMenuItem.Enabled = RowCount > 0;
                addNewToolStripMenuItem.Enabled = true;
            }
        }

        /// <summary>
        /// The context menu handlers call the same private methods that HandleCmd uses.
        /// </summary>
        void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Remove();
        }

        void removeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RemoveAll();
        }

        void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveSpecialScalars();
        }

        void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadSpecialScalars();
        }

        void addNewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddNew();
        }

        void editValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditValue();
        }

        /// <summary>
        /// A row without a ScalarWrapper is the prompt row, so its text names a new scalar created
        /// with _defaultValue. On an existing row, column 0 means a rename and any other column
        /// takes the edited text as the new cell value.
        /// </summary>
        void OnEditCompleted(IObjectList item, int columnChanged, int itemIndex)
        {
            ScalarWrapper wrapper = LightData[itemIndex] as ScalarWrapper;
            bool bAdd = wrapper == null;

            // For column 1 this holds the value text, despite the variable name.
            string scalarName = item.GetColumnObjectData(columnChanged) as string;
            if (bAdd)
            {
                // this is creating a new scalar
                AddUserScalar(scalarName, _defaultValue.ToString());
            }
            else
            {
                Guid scalarKey = wrapper.Scalar.Id;
                Scalar scalar = wrapper.Scalar;

                if (columnChanged == 0)
                {
                    // The name may not have been changed, so just filter out the case were we would be deleting the scalar,
                    // but not adding a scalar back in with the same exact same name.
                    if (scalarName.ToLower() != scalar.DisplayableName.ToLower())
                    {
                        // Read before the old scalar goes so the new one gets the same number.
                        double currentScalarValue = scalar.GetDouble();
                        using (Transaction t = Transaction.On(ResultsScalars))
                        {
                            // Adding first and removing only on Added keeps the original when the
                            // new name is rejected or already exists; this rename takes no undo
                            // snapshot and writes no log.
                            if (AddUserScalar(scalarName, currentScalarValue.ToString()) == ResultsScalars.AddUserScalarResult.Added)
                                ResultsScalars.UserScalars.Remove(scalarKey);
                        }
                    }
                }
                else
                {
                    wrapper.SetColumnObjectData(columnChanged, scalarName);
                }
            }
        }

        #endregion

        #region Methods - Overrides

        protected override IObjectList GetColumn0Item(IObjectList data)
        {
            // Ignores data and always returns a new single-entry item.
            return new LightListObjectArrayItem(1);
        }

        protected override string GetToolTip(LightListViewHeader lightHeader, IObjectList data, int x, int y)
        {
            // Column 1 shows the numeric value tooltip; other columns use the base tooltip.
            return x == 1 ? Resources.NumericValue : base.GetToolTip(lightHeader, data, x, y);
        }

        public void OnRequestDeleteRow(object sender, EventArgs e)
        {
            // A delete request acts only when the name column is selected; in the value column it
            // does nothing.
            if (CellSelected.X == 0)
                Remove();
        }

        protected override void DisposeMain(bool isDisposing)
        {
            if (_alreadyDisposed)
                return;

            if (isDisposing)
            {
                // New delegates still unhook the handlers, because delegates compare equal by
                // target and method.
                EditCompleted -= new LightListView.LightListViewEditCompleteEventHandler(OnEditCompleted);
                RequestDeleteRow -= new EventHandler(OnRequestDeleteRow);
            }

            base.DisposeMain(isDisposing);

            // Set after base disposal so a second call returns at once.
            _alreadyDisposed = true;
        }

        #endregion

        #region Methods - For Undo Operations

        /// <summary>
        /// Writes ResultsScalars into a new MemoryStream with FastWrite and returns it with its
        /// position at the end of the data, or null after disposing it if writing throws. The
        /// writer is left undisposed; disposing it would also close the stream. A null return is
        /// accepted by the using blocks that call this.
        /// </summary>
        public MemoryStream SaveForUndo()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            try
            {
                ResultsScalars.FastWrite(writer, null);
            }
            catch
            {
                stream.Dispose();
                stream = null;
            }

            return stream;
        }

        #endregion
    }
}
