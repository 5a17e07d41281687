/*
 * Keeps a grid editing control and a list-valued scalar in step, with the form helper supplying
 * scalar lookup, preferences, tooltips and error reporting. The grid's Text holds every cell value
 * joined by '|'. ScalarToGridEdit writes that text from the scalar, and the size-changed handler
 * reads it back in full. A single cell edit is instead applied to one scalar element, after
 * walking up from the cell to its grid. The _inSizeChanged flag ties these together: while the
 * scalar is being rebuilt from the grid, both a nested size change and any write back to the
 * grid's text are skipped.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.FormHelper.Properties;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.FormHelper
{
    class WpfScalarGridEditHelper
    {
        private readonly WPFScalarFormControlHelper _formHelper;
        /// <summary>
        /// True only inside GridEditGridSizeChanged; it is cleared in that method's finally block,
        /// so an exception cannot leave grid updates blocked.
        /// </summary>
        private          bool                       _inSizeChanged;

        public WpfScalarGridEditHelper(WPFScalarFormControlHelper formHelper)
        {
            _formHelper = formHelper;
        }

        /// <summary>
        /// Order matters: the default is set and the current scalar is written into the grid before
        /// the handlers are attached. The incoming error message is returned unchanged.
        /// </summary>
        public string InitializeGridEdit(IGridEdit gridEdit, Scalar scalar, IVariableDisplay variable, string errorMessage)
        {
            SetGridEditDefaultValue(gridEdit, scalar, variable);
            ScalarToGridEdit(gridEdit, scalar, variable);

            // Each handler is removed before being added, so initialising the same grid again does
            // not subscribe it twice.
            gridEdit.CellChanged     -= GridEditCellChanged;
            gridEdit.CellChanged     += GridEditCellChanged;
            gridEdit.GridSizeChanged -= GridEditGridSizeChanged;
            gridEdit.GridSizeChanged += GridEditGridSizeChanged;

            return errorMessage;
        }

        private void SetGridEditDefaultValue(IGridEdit gridEdit, Scalar scalar, IVariableDisplay variable)
        {
            ScalarDefinition scalarDefinition = ScalarManager2.Instance.GetScalarDefinition(scalar.Id);

            // Bool lists take the raw default string. Other types parse it as an invariant-culture
            // double, so "2.5" is read the same under any UI culture, and then format it through
            // the variable. An empty or unparsable default leaves the grid's DefaultValue
            // untouched.
            if (scalarDefinition.StorageType == ValueStorageType.ValueList_of_Bool)
            {
                gridEdit.DefaultValue = scalarDefinition.DefaultValue;
            }
            else // try to format according to variable
            {
                if (!String.IsNullOrEmpty(scalarDefinition.DefaultValue))
                {
                    double defaultValue;

                    if (Double.TryParse(scalarDefinition.DefaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out defaultValue))
                    {
                        gridEdit.DefaultValue = variable.Format(defaultValue, _formHelper.Preferences, null, true);
                    }
                }
            }
        }

        /// <summary>
        /// Controls that are not grid edits are ignored.
        /// </summary>
        public void RemoveCallBacksFromControl(FrameworkElement control)
        {
            if (control is IGridEdit)
            {
                IGridEdit gridEdit = (IGridEdit) control;

                gridEdit.CellChanged     -= GridEditCellChanged;
                gridEdit.GridSizeChanged -= GridEditGridSizeChanged;
            }
        }

        private void GridEditGridSizeChanged(object sender, RoutedEventArgs e)
        {
            if (!_inSizeChanged)
            {
                try
                {
                    _inSizeChanged = true;

                    IGridEdit gridEdit = (IGridEdit) sender;
                    int       count    = gridEdit.GetCellCount;
                    IVariableDisplay variable;
                    Scalar scalar = _formHelper.GetScalar((FrameworkElement) gridEdit, out variable);
                    IVariableParse variableParse = variable as IVariableParse;

                    if (scalar != null)
                    {
                        // The scalar is first resized to the grid's cell count and then rebuilt
                        // from the text, which may hold more pieces than that count.
                        scalar.Count = count;

                        if (gridEdit.Text.Length > 0)
                        {
                            // Example: with 2 cells and text "1|abc|3", element 0 gets 1 and
                            // element 1 gets 0 because "abc" fails to parse. At the third piece,
                            // Count grows from 2 to 3 before element 2 gets 3.
                            string[] values = gridEdit.Text.Split('|');
                            int      i      = 0;

                            foreach (string value in values)
                            {
                                double       number = 0;
                                NumberParseErrorCode errorCode = default(NumberParseErrorCode);

                                if (!variableParse.TryParse(value, _formHelper.Preferences, null, ref number, ref errorCode))
                                {
                                    number = 0;
                                }

                                if (scalar.Count <= i)
                                {
                                    scalar.Count = i + 1;
                                }

                                scalar.SetValue(i, number);

                                FrameworkElement cellElement = gridEdit.GetCell(i) as FrameworkElement;

                                if (cellElement != null)
                                {
                                    // Each cell takes the grid's Tag before its tooltip is built.
                                    // The opening handler is removed before being re-added, so
                                    // repeated size changes keep a single subscription.
                                    cellElement.Tag        = ((FrameworkElement) gridEdit).Tag;
                                    cellElement.ToolTip    = _formHelper.GetToolTip(cellElement);
                                    cellElement.ToolTipOpening -= _formHelper.ControlToolTipOpening;
                                    cellElement.ToolTipOpening += _formHelper.ControlToolTipOpening;
                                }

                                i++;
                            }
                        }
                        else
                        {
                            // Empty grid text empties the scalar, overriding the cell count set
                            // above.
                            scalar.Count = 0;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Failures are reported without a dialog; the finally block still resets the
                    // reentrancy flag.
                    WPFScalarFormControlHelper.NotifyNoDialog(NotificationNumber.GridEditGridSizeChangedFail, Resources.GridEditGridSizeChangedFail, sender, exc);
                }
                finally
                {
                    _inSizeChanged = false;
                }
            }
        }

        private void GridEditCellChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement cell   = sender as FrameworkElement;
                FrameworkElement parent = cell.Parent as FrameworkElement;
                IGridEdit        gridEditControl = null;

                // Climbs the logical parent chain from the cell until an IGridEdit is found, and
                // ends with null when a parent is not a FrameworkElement. After a break, parent
                // holds the grid itself, which is what GetScalar is given below.
                do
                {
                    if (parent is IGridEdit)
                    {
                        gridEditControl = parent as IGridEdit;
                        break;
                    }
                    else if (parent != null && parent.Parent != null && parent.Parent is FrameworkElement)
                    {
                        parent = parent.Parent as FrameworkElement;
                    }
                    else
                    {
                        parent = null;
                    }
                } while (parent != null);

                if (gridEditControl != null)
                {
                    // A negative index means the sender is not recognised as a cell of this grid,
                    // and the change is ignored.
                    int index = gridEditControl.CellNumberFromCell(sender);

                    if (index >= 0)
                    {
                        IVariableDisplay variable;
                        Scalar           scalar = _formHelper.GetScalar(parent, out variable);

                        if (cell is TextBox)
                        {
                            TextBox textBox = (TextBox) cell;
                            if (scalar != null)
                            {
                                GridEditTextBoxChanged(gridEditControl, index, variable, scalar, textBox);
                            }
                        }
                        else if (cell is CheckBox)
                        {
                            CheckBox checkBox = (CheckBox) cell;
                            if (scalar != null)
                            {
                                // Indexes past the end are inserted rather than set, so a newly
                                // added cell extends the scalar.
                                if (index < scalar.Count)
                                {
                                    scalar.SetValue(index, checkBox.IsChecked == true);
                                }
                                else
                                {
                                    scalar.Insert(index, checkBox.IsChecked == true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WPFScalarFormControlHelper.NotifyNoDialog(NotificationNumber.GridEditCellChangedFail, Resources.GridEditCellChangedFail, sender, exc);
            }
        }

        /// <summary>
        /// A parse failure or a NaN result only marks the text box in error and leaves the scalar
        /// element as it was.
        /// </summary>
        private void GridEditTextBoxChanged(IGridEdit gridEditControl, int index, IVariableDisplay variable, Scalar scalar, TextBox textBox)
        {
            IVariableParse variableParse = variable as IVariableParse;
            NumberParseErrorCode errorCode = default(NumberParseErrorCode);
            double number = 0;

            if (!variableParse.TryParse(textBox.Text, _formHelper.Preferences, null, ref number, ref errorCode))
            {
                string message = errorCode == NumberParseErrorCode.InvalidNumber ? Resources.ControlInvalidNumber : Resources.ControlInvalidUnits;
                _formHelper.ErrorHandler.SetError(textBox, message);
            }
            else if (Double.IsNaN(number))
                _formHelper.ErrorHandler.SetError(textBox, Resources.ControlInvalidNumber);
            else
            {
                // Set the value.
                if (index < scalar.Count)
                {
                    scalar.SetValue(index, number);
                }
                else
                {
                    scalar.Insert(index, number);
                }

                // Change its text.
                string newText = variable.Format(scalar.GetDouble(index), _formHelper.Preferences, _formHelper.VariableOverridesToUse, true);
                // The box is rewritten from the stored value, so the user's input is replaced by
                // the variable's own formatting of it.
                textBox.Text = newText;

                // Check for value range and set the value.
                if (scalar.IsNumeric)
                {
                    bool   valueInError;
                    double forcedValue;

                    // A temporary text box helper on the same cell performs the range check, which
                    // also shows or clears the cell's error. A forced value that is not NaN then
                    // replaces the stored element.
                    new WpfTextBoxScalarHelper(gridEditControl.GetCell(index) as TextBox, _formHelper).CheckValueInRange(
                        new ScalarVariableWrapper(scalar, variable, _formHelper), number, out valueInError, out forcedValue);

                    if (!Double.IsNaN(forcedValue))
                    {
                        scalar.SetValue(index, forcedValue);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while a size change is being processed, so the grid's text is not rewritten
        /// from a partly rebuilt scalar.
        /// </summary>
        public void ScalarToGridEdit(IGridEdit gridEdit, Scalar scalar, IVariableDisplay variable)
        {
            if (!_inSizeChanged)
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < scalar.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append('|');
                    }

                    if (scalar.StorageType == ValueStorageType.ValueList_of_Bool)
                    {
                        // Bool elements are written as lowercase "true" or "false", and numeric
                        // ones use the variable's format with the helper's overrides. For example,
                        // a three-element numeric scalar yields three formatted values joined as
                        // "a|b|c", and an empty scalar yields empty text.
                        sb.Append(scalar.GetBool(i) ? "true" : "false");
                    }
                    else
                    {
                        string value = variable.Format(scalar.GetDouble(i), _formHelper.Preferences, _formHelper.VariableOverridesToUse, true);
                        sb.Append(value);
                    }
                }

                gridEdit.Text = sb.ToString();
            }
        }
    }
}
