using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using CalroVex.CommonComponents.FormHelper.Properties;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.LightlistView;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.FormHelper.ScalarView
{
    /// <summary>
    /// Shows the scalars of an IScalarsViewable as rows, optionally grouped under bucket header
    /// rows. A list scalar is drawn as a parent row plus one hidden row per element, which the
    /// expander icon reveals.
    /// </summary>
    public class ScalarListView : PrintableLightListView
    {
        #region Fields

        private IVariablePreferences _preferences;
        private IScalarsViewable _scalars;
        private List<ILimitsPool> _limits;
        private bool _alreadyDisposed;
        private ImageList _imageList1;
        private IContainer components = null;
        private bool _hexOverride;
        private bool _allowEditingValueColumn = true;
        private bool _allowEditingAllColumns = false;
        /// <summary>
        /// The constructor sets DisableSort to false, so rows are sorted unless a caller turns this
        /// back on.
        /// </summary>
        private bool _disableSort = true;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarListView" /> class.
        /// </summary>
        public ScalarListView()
        {
            // Default values
            DisableSort = false;

            DisplayCategories = true;
            ShowHeadersEvenIfEmpty = false;
            SetScalarFullEdit = false;

            // Creates _imageList1, whose image width the click handlers use to tell the expander
            // icon apart from the name text.
            InitializeComponent();

            //Set custom border (around the header) color so it will stand out
            //from control because the header will be white.
            BorderColor = Color.FromArgb(101, 147, 207);
        }

        #region Events

        /// <summary>
        /// One or more scalar visibilities changed (even though not changed in this scalar view).
        /// </summary>
        public event EventHandler ScalarVisibilityChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Show headers even if empty.
        /// </summary>
        public bool ShowHeadersEvenIfEmpty { get; set; }

        /// <summary>
        /// When true, every editable scalar row gets AllUnlocked edit permissions in
        /// FillListHelper, whatever bucket it sits under. Non-editable scalars stay Locked.
        /// </summary>
        public bool SetScalarFullEdit { get; set; }

        /// <summary>
        /// The scalar preferences
        /// </summary>
        /// <value>The preferences.</value>
        public IVariablePreferences Preferences
        {
            get { return _preferences; }
            set
            {
                // Detach from the old preferences before switching, so a replaced object neither
                // keeps this control alive through its event nor triggers repaints of it.
                if (_preferences != null) _preferences.PreferenceChanged -= PreferencesPreferenceChanged;
                _preferences = value;
                if (_preferences != null) _preferences.PreferenceChanged += PreferencesPreferenceChanged;
            }
        }

        /// <summary>
        /// Gets or sets the variables handler.
        /// </summary>
        /// <value>
        /// The variables handler.
        /// </value>
        public IVariablesHandler VariablesHandler { get; set; }

        /// <summary>
        /// The scalar pool
        /// </summary>
        /// <value>The scalars.</value>
        public IScalarsViewable Scalars
        {
            get { return _scalars; }
            set
            {
                // Same detach-before-replace rule as Preferences, so assigning Scalars twice never
                // leaves two ScalarsChanged subscriptions.
                if (_scalars != null) _scalars.Events.OnChanged -= ScalarsChanged;

                _scalars = value;

                if (_scalars != null)
                {
                    _scalars.Events.OnChanged += ScalarsChanged;

                    // VariablesHandler must already be set for this subscription to happen.
                    // Removing before adding keeps exactly one UserPreferenceChanged subscription
                    // however often Scalars is assigned.
                    if (VariablesHandler != null)
                    {
                        VariablesHandler.VariablePreferences.PreferenceChanged -= UserPreferenceChanged;
                        VariablesHandler.VariablePreferences.PreferenceChanged += UserPreferenceChanged;
                    }
                }

                Debug.WriteLine("ScalarListView.Scalars - set");

                // Rebuilds the rows on every assignment. Assigning null leaves an empty list.
                ThreadSafeFillScalarList();
            }
        }

        /// <summary>
        /// Gets or sets the limits.
        /// </summary>
        /// <value>
        /// The limits.
        /// </value>
        public List<ILimitsPool> Limits
        {
            get { return _limits; }
            set
            {
                // Existing rows keep the list they were built with. A new list only reaches rows
                // created by the next refill.
                _limits = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow editing value column].
        /// </summary>
        /// <value>
        /// <c>true</c> if [allow editing value column]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowEditingValueColumn
        {
            get
            {
                return _allowEditingValueColumn;
            }
            set
            {
                // Read only by InitializeControl, so set it before that call.
                _allowEditingValueColumn = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow editing all columns].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow editing all columns]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowEditingAllColumns
        {
            get
            {
                return _allowEditingAllColumns;
            }
            set
            {
                // Read only by InitializeControl. Changing it afterwards does not add or remove
                // editors.
                _allowEditingAllColumns = value;
            }
        }

        /// <summary>
        /// Gets or sets if the list should get refilled when visibility changes.
        /// </summary>
        /// <value>
        ///   <c>true</c> if list should get refilled when visibility changes; otherwise, <c>false</c>.
        /// </value>
        public bool RefillWhenVisibilityChanges { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [display variable unique identifier and name] display the guid and variable name column.
        /// </summary>
        /// <value>
        /// <c>true</c> if [display variable unique identifier and name]; otherwise, <c>false</c>.
        /// </value>
        public bool DisplayVariableGuidAndName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [hex override] hexadecimal and mnemonic formats will be overridden by decimal format if true.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [hex override]; otherwise, <c>false</c>.
        /// </value>
        public bool HexOverride
        {
            get
            {
                return _hexOverride;
            }
            set
            {
                // Stored for rows built by later fills and pushed to every existing row. Header
                // and prompt rows are skipped because they are not ScalarWrapper.
                _hexOverride = value;

                for (int i = 0; i < LightData.Count; i++)
                {
                    ScalarWrapper row = LightData[i] as ScalarWrapper;
                    if (row != null)
                    {
                        row.HexOverride = HexOverride;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [disable sort] and show the items in the order their added to the pool.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [disable sort]; otherwise, <c>false</c>.
        /// </value>
        public bool DisableSort
        {
            get { return _disableSort; }
            // Read only while filling, so changing it does not reorder rows already shown.
            set { _disableSort = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow user scalars] prevent or allow adding new scalars.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow user scalars]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowUserScalars { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [display categories] eg Sample, Results.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [display categories]; otherwise, <c>false</c>.
        /// </value>
        public bool DisplayCategories { get; set; }

        /// <summary>
        /// Add a prompt row at the end of the list to allow the user to add a new scalar.
        /// </summary>
        public bool AddPromptRowAtEnd { get; set; }

        /// <summary>
        /// Supress the unit column.
        /// </summary>
        protected bool SuppressUnitColumn { get; set; }

        /// <summary>
        /// Supress all non numeric values from the display.
        /// </summary>
        /// <value>
        /// The supress non numeric.
        /// </value>
        public bool SuppressNonNumeric { get; set; }

        /// <summary>
        /// Null when Scalars is not a ScalarPool. The fill then ignores DisplayCategories and shows
        /// one flat list without headers.
        /// </summary>
        private ScalarPool TheScalarPool { get { return _scalars as ScalarPool; } }

        #endregion Properties

        #region Black box

        public void InitializeControl()
        {
            InitializeControl(false, true, true, true, StringAlignment.Center);
        }

        /// <summary>
        /// Set the editing flags, SuppressUnitColumn and DisplayVariableGuidAndName before calling
        /// this, because they decide which columns exist. The order Name, Value, Units, GUID,
        /// VARIABLE NAME must match ScalarWrapper.GetColumnObjectData: with units the GUID is
        /// column 3, without units it is column 2.
        /// </summary>
        public void InitializeControl(bool stretchLast, bool columnsSizable, bool columnsSortable,
                                              bool columnsRearrangable, StringAlignment headerTextAlignment = StringAlignment.Center)
        {
            // force no sorting regardless of what is passed in
            columnsSortable = false;

            DisableMouseInteraction = false;

            StretchLast = stretchLast;
            ShowIcons = false;

            int column = 0;
            if (_allowEditingAllColumns)
            {
                // The name editor rejects empty text and purely numeric text, and restricts the
                // characters typed.
                AddColumn(Resources.ScalarListNameTitle, 200, true, column++,
                    StringComparer, StringFormat, new ScalarInPlaceEditControl()
                    {
                        RestrictCharacters = true,
                        // Do not have a leading 0, set to true
                        NumericTextForbidden = true,
                        // Non-empty string
                        NoEmptyText = true
                    }, StringAlignment.Near);
            }
            else
            {
                AddColumn(Resources.ScalarListNameTitle, 200, true, column++,
                    StringComparer, StringFormat, StringAlignment.Near, StringAlignment.Near);
            }


            // The value column is editable when either flag is set.
            if (_allowEditingAllColumns || _allowEditingValueColumn)
            {
                AddColumn(Resources.ScalarListValueTitle, 100, true, column++,
                    StringComparer, StringFormat, new ScalarInPlaceEditControl()
                    {
                        // Leading zeros would cause ill formed values when the lose focus
                        // e.g 08.1000. 08 is not valid base10
                        NumericTextRequired = true
                    }, StringAlignment.Near);
            }
            else
            {
                AddColumn(Resources.ScalarListValueTitle, 100, true, column++,
                    StringComparer, StringFormat, StringAlignment.Near, StringAlignment.Near);
            }

            // Column won't be added if we are in data transfer mode app
            if (!SuppressUnitColumn)
            {
                if (_allowEditingAllColumns)
                {
                    AddColumn(Resources.ScalarListUnitsTitle, 100, true, column++,
                        StringComparer, StringFormat, new ScalarInPlaceEditControl(), StringAlignment.Near);
                }
                else
                {
                    AddColumn(Resources.ScalarListUnitsTitle, 100, true, column++,
                        StringComparer, StringFormat, StringAlignment.Near, StringAlignment.Near);
                }
            }


            if (DisplayVariableGuidAndName)
            {
                AddColumn("GUID", 100, true, column++, StringComparer, StringFormat, StringAlignment.Near, StringAlignment.Near);
                AddColumn("VARIABLE NAME", 100, true, column, StringComparer, StringFormat, StringAlignment.Near, StringAlignment.Near);
            }


            // Center leaves headers as created. Any other alignment is applied to every header.
            if (headerTextAlignment != StringAlignment.Center)
            {
                for (int i = 0; i < LightHeaders.Count; ++i)
                {
                    LightListViewHeader lheader = LightHeaders[i] as LightListViewHeader;
                    if (lheader != null) lheader.HeaderTextAlignment = headerTextAlignment;
                }
            }

            ColumnsSizable = columnsSizable;
            // Always false here because of the forced assignment above.
            ColumnsSortable = columnsSortable;
            ColumnsRearrangable = columnsRearrangable;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            Trace.WriteLine("ScalarListView.OnMouseDoubleClick()");

            if (base.CellSelected.X == 0)
            {
                var row = this.SelectedRowObject() as ScalarWrapper;
                if (row != null)
                {
                    if (row.Scalar.IsList)
                    {
                        // Double click toggles a list scalar only when it lands right of the
                        // expander icon, at or beyond the image width plus 2 pixels measured from
                        // the control's left edge. Clicks on the icon itself are handled by
                        // OnMouseClick.
                        if (e.X >= _imageList1.ImageSize.Width + 2)
                        {
                            // ListIndex below 0 marks the parent row. ImageIndex 0 means
                            // collapsed, so the row expands; 1 means expanded, so it collapses.
                            if (row.ImageIndex >= 0 && row.ListIndex < 0) // image indexes are 0 and 1
                            {
                                SetScalarExpand(row, row.ImageIndex == 0);
                            }
                        }
                    }
                }
            }

            // Forward complete event to base class
            base.OnMouseDoubleClick(e);
        }


        protected override void OnMouseClick(MouseEventArgs e)
        {
            Trace.WriteLine("ScalarListView.OnMouseClick()");

            if (base.CellSelected.X == 0)
            {
                var row = this.SelectedRowObject() as ScalarWrapper;
                if (row != null)
                {
                    if (row.Scalar.IsList)
                    {
                        // Single click toggles only on the expander icon strip. For example, with
                        // 16-pixel images that is x below 18.
                        if (e.X < _imageList1.ImageSize.Width + 2)
                        {
                            if (row.ImageIndex >= 0 && row.ListIndex < 0) // image indexes are 0 and 1
                            {
                                SetScalarExpand(row, row.ImageIndex == 0);
                            }
                        }
                    }
                }
            }

            // Forward complete event to base class
            base.OnMouseClick(e);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        protected override void DisposeMain(bool isDisposing)
        {
            // Has object been disposed?
            if (_alreadyDisposed)
            {
                return;
            }

            // Unhook from the pool and preferences so they stop calling into the disposed control.
            // _alreadyDisposed makes a second call a no-op.
            if (isDisposing)
            {
                if (_preferences != null) _preferences.PreferenceChanged -= PreferencesPreferenceChanged;
                if (_scalars != null)
                {
                    _scalars.Events.OnChanged -= ScalarsChanged;
                    if (VariablesHandler != null)
                    {
                        VariablesHandler.VariablePreferences.PreferenceChanged -= UserPreferenceChanged;
                    }
                }

                // Dispose managed code
                components.Dispose();
                if (_limits != null)
                {
                    // Clear empties the same list object that the caller assigned to Limits and
                    // that the row wrappers hold.
                    _limits.Clear();
                    _limits = null;
                }
                _scalars = null;
            }


            // remember that the code has been disposed
            _alreadyDisposed = true;
        }

        #endregion Black box

        #region Events

        /// <summary>
        /// Called when preferences changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="VariablePreferenceEventArgs"/> instance containing the event data.</param>
        private void PreferencesPreferenceChanged(object sender, VariablePreferenceEventArgs e)
        {
            // The wrappers hold this preferences object and format on each GetColumnObjectData
            // call, so a repaint shows the new units without a refill.
            Invalidate();
        }

        private delegate void MultipleEventsDelegate(MultipleEventArgs e);

        /// <summary>
        /// Called when the scalars changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MultipleEventArgs"/> instance containing the event data.</param>
        void ScalarsChanged(object sender, MultipleEventArgs e)
        {
            // Events may arrive on a worker thread. The work is posted to the UI thread, and this
            // handler returns before the list is updated.
            if (MainApp.App.InvokeRequiredForUI)
            {
                MainApp.App.BeginInvokeForUI(new MultipleEventsDelegate(ScalarsChanged), e);
            }
            else
            {
                ScalarsChanged(e);
            }
        }

        /// <summary>
        /// Called when the scalars changed.
        /// </summary>
        /// <param name="e">The <see cref="MultipleEventArgs"/> instance containing the event data.</param>
        private void ScalarsChanged(MultipleEventArgs e)
        {
            if (Scalars == null)
            {
                // Don't need to do this if it hasn't been created yet (do it later)
                return;
            }

            using (Transaction.On(Scalars))
            {
                bool refreshValues = false;
                bool refreshVisibilities = false;

                // An event naming a scalar only counts when that scalar has a row here. Visibility
                // and bucket-added events count only when RefillWhenVisibilityChanges is set. All
                // other events are ignored.
                for (int i = 0; i < e.Count; i++)
                {
                    Guid scalarId = Guid.Empty;
                    scalarId = ScalarEventHelper.GetScalarIdFromEventArgs(e[i]);

                    if (scalarId != Guid.Empty)
                    {
                        int index = FindScalar(scalarId);
                        if (index >= 0)
                        {
                            refreshValues = true;
                        }
                    }
                    else if (e[i] is ScalarVisibilityChangedInBucketEventArgs ||
                             e[i] is ScalarVisibilityChangedInPoolEventArgs ||
                             e[i] is ScalarBucketAddedEventArgs)
                    {
                        if (RefillWhenVisibilityChanges)
                        {
                            refreshVisibilities = true;
                        }
                    }
                }

                // A refill already ends in AdjustAndUpdate, so it takes precedence over a value
                // refresh. The visibility event is raised after the new rows exist.
                if (refreshVisibilities)
                {
                    ThreadSafeFillScalarList();
                    OnScalarVisibilityChanged();
                }
                else if (refreshValues)
                {
                    AdjustAndUpdate();
                }
            }
        }

        /// <summary>
        /// Handles the PreferenceChanged event of the UserPreferences control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="VariablePreferenceEventArgs"/> instance containing the event data.</param>
        void UserPreferenceChanged(object sender, VariablePreferenceEventArgs e)
        {
            //Reloads the user scalars when user preferences changed
            VariablesHandler.LoadSettings(VariablesHandlerSettingsType.UserScalars, null);
        }

        #endregion /Events

        #region Methods

        /// <summary>
        /// Returns the LightData index of the first row for the scalar, or -1. A list scalar's
        /// parent row precedes its element rows, so the parent is the one found. Header and prompt
        /// rows are skipped.
        /// </summary>
        private int FindScalar(Guid scalarId)
        {
            for (int i = 0; i < LightData.Count; i++)
            {
                var scalarWrapper = LightData[i] as ScalarWrapper;

                if (scalarWrapper != null)
                {
                    if (scalarWrapper.Scalar.Id == scalarId)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(
                    typeof(ScalarListView));
            this._imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // _imageList1
            // 
            this._imageList1.ImageStream =
                ((System.Windows.Forms.ImageListStreamer)(
                    resources.GetObject("_imageList1.ImageStream")));
            this._imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this._imageList1.Images.SetKeyName(0, "plus.bmp");
            this._imageList1.Images.SetKeyName(1, "minus.bmp");
            // 
            // ScalarListView
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "ScalarListView";
            this.SmallImageList = _imageList1;
            this.UseTreeExpanders = true;
            this.ResumeLayout(false);
        }

        private delegate void ThreadSafeFillScalarListCallback();
        /// <summary>
        /// Off the UI thread this only posts itself and returns at once. The rebuild happens later
        /// on the UI thread.
        /// </summary>
        private void ThreadSafeFillScalarList()
        {
            if (InvokeRequired)
            {
                var d = new ThreadSafeFillScalarListCallback(ThreadSafeFillScalarList);
                BeginInvoke(d);
            }
            else
            {
                // Held true across ClearList and all row additions, and released before
                // AdjustAndUpdate and Refresh.
                LockPaintingToImage = true;
                ClearList();
                if (_scalars != null)
                {
                    // Main scalars get a header only when some are visible. ShowHeadersEvenIfEmpty
                    // applies to child buckets only.
                    if (DisplayCategories && TheScalarPool != null)
                    {
                        //Main (naturaly)
                        if (TheScalarPool.MainBucket.VisibleScalars.Count > 0)
                        {
                            FillListHelper(TheScalarPool.MainBucket, Resources.ScalarListView_ThreadSafeFillScalarList_Main, true);
                        }

                        List<ScalarBucket> buckets = TheScalarPool.GetChildBuckets(TheScalarPool.MainBucket);

                        foreach (ScalarBucket bucket in buckets)
                        {

                            if (ShowHeadersEvenIfEmpty || bucket.VisibleScalars.Count > 0)
                            {
                                string areaName;
                                // Only the user bucket and the results zone get a section. Any
                                // other child bucket is skipped even when ShowHeadersEvenIfEmpty
                                // is set.
                                if (bucket.Id == ResultsScalars.UserBucketId)
                                    areaName = Resources.ScalarListView_ThreadSafeFillScalarList_User;
                                else if (bucket.Id == ResultsScalars.ResultsZone)
                                    areaName = Resources.ScalarListView_ThreadSafeFillScalarList_ResultsZone;
                                else
                                {
                                    // We cannot have another bucket
                                    // NOTE: THIS LINE IS ESSENTIAL
                                    continue;
                                }
                                FillListHelper(bucket, areaName, true);

                            }

                        }
                    }
                    else
                    {
                        // A null header makes FillListHelper give every editable scalar
                        // AllUnlocked permissions.
                        FillListHelper(_scalars, null, true);
                    }

                    // Added only when Scalars is set. The item has two cells, name and value.
                    if (AddPromptRowAtEnd)
                    {
                        EmptyRowMarker = Resources.EmptyRowPrompt;
                        var promptItem = new LightListObjectArrayItem(2);
                        // 2 column (Name and Value)
                        promptItem.SetData(0, EmptyRowMarker);
                        promptItem.SetData(1, string.Empty);
                        AddRowItem(promptItem);
                    }
                }

                LockPaintingToImage = false;
                AdjustAndUpdate();

                Refresh();
            }
        }

        /// <summary>
        /// Appends an optional header row and then the scalar rows after the rows already present.
        /// Edit permissions and denied rows are keyed by RowCount read just before each AddRowItem,
        /// so that call must stay after them or every index shifts by one.
        /// </summary>
        private void FillListHelper(IScalarsViewable theScalars, string header, bool makeRowsVisible)
        {
            List<ScalarLocation> visibleLocations = theScalars.VisibleScalars;

            // Only add visible scalars.
            var visibleScalars = new List<ScalarWrapper>();

            // Starting from DisplayCategories shows icons for header rows. Finding a list scalar
            // turns them on as well.
            bool foundParents = DisplayCategories;

            foreach (var location in visibleLocations)
            {
                Scalar scalar = theScalars.GetScalar(location);

                //Will skip adding if scalar does not have a variable ID
                if (scalar.VariableId != Guid.Empty)
                {
                    // Non-numeric scalars are dropped only when SuppressNonNumeric is set.
                    if (scalar.IsNumeric || !SuppressNonNumeric)
                    {
                        visibleScalars.Add(new ScalarWrapper(scalar, _preferences, _limits, _hexOverride, VariablesHandler)
                        {
                            SuppressUnitColumn = SuppressUnitColumn
                        });
                    }
                }
            }

            // Sort items
            if (!DisableSort)
            {
                // Sorts by the column 0 text before any element rows exist, so each list's element
                // rows stay in index order right after their parent.
                visibleScalars.Sort(new ScalarWrapper.ScalarWrapperComparer());
            }

            if (!string.IsNullOrEmpty(header))
            {
                var headerItem = new LightListObjectArrayItem(1); // first column
                headerItem.SetData(0, header);
                // Icon 1 when the section's rows start visible, 0 otherwise.
                headerItem.ImageIndex = makeRowsVisible ? 1 : 0;

                AddRowItem(headerItem);
            }

            var denyEditsRows = new ArrayList();

            foreach (ScalarWrapper row in visibleScalars)
            {
                //Lock Editing of all rows if the Scalar Editable flag is false (single scalar)
                if (!row.Scalar.Editable)
                {
                    denyEditsRows.Add(RowCount);

                    //** LightListView Called with Options RowEditPermissions /
                    //(Locked, Children Locked, Children Unlocked, All Unlocked)
                    RowEditPermissionsAddOrModify(RowCount, RowEditPermissions.Locked);
                }
                else if (SetScalarFullEdit)//Enforce Editing in every Scalar Row
                {
                    //If  false (Scalars), only user Scalars is editable
                    RowEditPermissionsAddOrModify(RowCount, RowEditPermissions.AllUnlocked);//Column Editing is Allowed incl rows children
                }
                //Allow Edit even for variables with list indicator in Sample User Scalars
                else if (header == null || header.Equals(Resources.ScalarListView_ThreadSafeFillScalarList_User)
                         || header.Equals(Resources.ScalarListView_ThreadSafeFillScalarList_SampleUserScalars))
                {
                    // Column Editing is Allowed incl rows children
                    RowEditPermissionsAddOrModify(RowCount, RowEditPermissions.AllUnlocked);
                }
                else
                {
                    // Column Editing is Allowed for row only
                    RowEditPermissionsAddOrModify(RowCount, RowEditPermissions.ChildrenLocked);
                }

                // The parent row always ends up in denyEditsRows: above when the scalar is not
                // editable, here when it is. Element rows are denied only for non-editable
                // scalars.
                if (row.Scalar.IsList)
                {
                    row.ImageIndex = 0;
                    if (row.Scalar.Editable)
                    {
                        denyEditsRows.Add(RowCount);
                    }
                    foundParents = true;
                    Debug.WriteLine("    Found row " + row.GetName());
                    AddRowItem(row);

                    // Rows with parents and children (more complex data structure)
                    for (int i = 0; i < row.Scalar.Count; i++)
                    {
                        //Wrapper adds list index
                        // add count
                        var newRow = new ScalarWrapper(row.Scalar, i, _preferences, _limits, _hexOverride, VariablesHandler)
                        {
                            SuppressUnitColumn = SuppressUnitColumn
                        };

                        //Scalar.Editable == flat user variables, (single scalar must be set to true)
                        //row.Scalar.ListState == 1 (list scalars can be overriden by editable value in table)
                        if (!row.Scalar.Editable)
                        {
                            denyEditsRows.Add(RowCount);
                        }

                        // Element rows start hidden until SetScalarExpand shows them. A list with
                        // Count 0 gets a parent row only.
                        newRow.Visible = false;

                        AddRowItem(newRow);
                    }
                }
                else
                {
                    // Non-list rows follow makeRowsVisible, while a list parent keeps its default
                    // visibility.
                    row.Visible = makeRowsVisible;
                    AddRowItem(row);
                }
            }
            if (DenyEditInRowList == null)
            {
                // The first call adopts this list. Later calls in the same fill append to it, so
                // indices from all buckets accumulate.
                DenyEditInRowList = denyEditsRows;
            }
            else
            {
                foreach (var item in denyEditsRows)
                {
                    DenyEditInRowList.Add(item);
                }
            }
            ShowIcons = foundParents;
        }

        /// <summary>
        /// Touches every row with the scalar's Id, so if the scalar appears in two sections both
        /// copies toggle. The parent row stays visible and only swaps its icon.
        /// </summary>
        private void SetScalarExpand(ScalarWrapper scalarWrapperToExpand, bool doExpand)
        {
            for (int i = 0; i < RowCount; ++i)
            {
                var scalarWrapper = LightData[i] as ScalarWrapper;
                if (scalarWrapper != null && scalarWrapper.Scalar.Id == scalarWrapperToExpand.Scalar.Id)
                {
                    if (scalarWrapper.ListIndex == -1)
                    {
                        scalarWrapper.Visible = true;
                        scalarWrapper.ImageIndex = doExpand ? 1 : 0; // image indexes are 0 and 1
                    }
                    else
                    {
                        scalarWrapper.Visible = doExpand;
                    }
                }
            }
            AdjustAndUpdate();
        }

        private void OnScalarVisibilityChanged()
        {
            // Copy to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null invocation.
            EventHandler handler = ScalarVisibilityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion /Methods
    }
}
