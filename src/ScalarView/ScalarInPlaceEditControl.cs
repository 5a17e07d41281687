/*
 * A TextBox used as the in-place cell editor through IInplaceEditor. Optional flags block certain
 * typed characters and validate the text when editing ends on Enter, Tab, Escape or loss of focus.
 * Text that fails validation reverts to what was last assigned through Value. EditComplete fires
 * at most once per showing, tracked by _completeEdit, which is reset when the control becomes
 * visible, and Tab is routed through OnKeyDown by ProcessCmdKey.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CalroVex.LightlistView;

namespace CalroVex.CommonComponents.FormHelper.ScalarView
{
    class ScalarInPlaceEditControl : TextBox, IInplaceEditor
    {
        #region Data

        /// <summary>
        /// Blocked only while RestrictCharacters is set.
        /// </summary>
        static readonly char[] ForbiddenChars = { ' ', '+', '-', '*', '/', '^', '(', ')', ':', '#' };
        /// <summary>
        /// Stops a second EditComplete, for example when Enter is followed by the loss of focus.
        /// </summary>
        bool _completeEdit = false;
        /// <summary>
        /// Updated on every Value assignment and used as the text to revert to.
        /// </summary>
        string _initialText;
        #endregion

        #region Properties - Public

        public bool RestrictCharacters { get; set; }

        public bool NumericTextRequired { get; set; }

        public bool NumericTextForbidden { get; set; }

        public bool NoEmptyText { get; set; }

        #endregion

        #region Constructor

        public ScalarInPlaceEditControl()
        {
            _initialText = Text;
            RestrictCharacters = false;
            NumericTextForbidden = false;
            NumericTextRequired = false;
            NoEmptyText = false;
        }

        #endregion

        #region IInPlaceControl Implementation

        public bool Initialized { get; set; }

        public object Value
        {
            get { return base.Text; }
            set
            {
                string text = value as string;
                base.Text = value == null ? string.Empty : text;
                _initialText = Text;
            }
        }

        public bool UsesColumnTextFormat { get { return false; } }

        public Control Control { get { return this; } }

        public event KeyEventHandler EditComplete;

        public bool CanEdit { get { return true; } }

        #endregion

        #region Methods - Overrides

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Focuses the box and reopens completion for the new edit session.
            if (Visible)
            {
                Focus();
                _completeEdit = false;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Marking the key as handled before the base call stops the character from being
            // inserted.
            if (RestrictCharacters)
                if (ForbiddenChars.Contains(e.KeyChar))
                    e.Handled = true;

            base.OnKeyPress(e);
        }

        bool ValidContent(string content)
        {
            // Parses with the current culture. With NumericTextRequired, "abc" fails; with
            // NumericTextForbidden, "12" fails; with NoEmptyText, "   " fails.
            bool isNumber = double.TryParse(content, out double number);
            return !(NumericTextForbidden && isNumber) && (!NumericTextRequired || isNumber) && (!NoEmptyText || !string.IsNullOrWhiteSpace(content));
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (EditComplete != null && !_completeEdit)
            {
                _completeEdit = true;

                if (!ValidContent(Text))
                    Text = _initialText;

                // Passes null key arguments, unlike the key path, which passes the pressed key.
                EditComplete(this, null);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab)
            {
                double.TryParse(Text, out double number);

                // Enter or Tab with invalid text beeps, selects all and keeps editing without
                // ending it; Escape skips this and ends the edit, reverting only invalid text.
                if (!ValidContent(Text))
                {
                    System.Media.SystemSounds.Beep.Play();
                    SelectAll();
                    e.Handled = true;
                    return;
                }
            }

            // These keys end the edit and are not passed to the base handler.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab || e.KeyCode == Keys.Escape)
            {
                if (EditComplete != null && !_completeEdit)
                {
                    _completeEdit = true;

                    if (!ValidContent(Text))
                        Text = _initialText;

                    EditComplete(this, e);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Tab)
            {
                // might we need to process tab, but still want to do our normal behavior.
                KeyEventArgs args = new KeyEventArgs(Keys.Tab);
                // If OnKeyDown rejected the text, returning true stops further Tab processing;
                // otherwise the base still handles it.
                OnKeyDown(args);
                // Note that we also may need to indicate this keypress is no longer needed
                if (args.Handled)
                    return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion
    }
}
