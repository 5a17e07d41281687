/*
 * Lines up the label-like text elements of a WPF form by giving them one shared width.
 * UpdateTextWidths collects elements by walking panels, headered content, expander headers and
 * user-control master panels, keeping TextBlocks and CheckBoxes chosen by the last letter of their
 * name. Each element is measured with FormattedText in its own font. Every collected element that
 * has already been laid out is then sized to the widest text plus an extra width. That extra width
 * is computed on the first call that finds a laid-out element and is reused by the instance
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalroVex.CommonComponents.FormHelper
{
    public class WpfTextAligner
    {
        /// <summary>
        /// A negative or zero value means not yet computed, so a zero result is recomputed on the
        /// next call.
        /// </summary>
        private double  _extraWidth = -1;
        /// <summary>
        /// Name of the panel looked up inside a UserControl to continue the search into it.
        /// </summary>
        private const string MasterPanelName = "MasterPanel";

        public void UpdateTextWidths(Panel form)
        {
            List<FrameworkElement> textControls = new List<FrameworkElement>();

            GetTextControls(form, textControls);

            double maxWidth = 0;
            double textWidth = 0;
            double maxTextBoxMargin = 0;
            FrameworkElement firstControl = textControls.Count > 0 ? textControls[0] : null;

            // Only elements with a nonzero ActualWidth, meaning already laid out, contribute
            // widths and gaps and are resized; text width is taken from all of them.
            foreach (FrameworkElement element in textControls)
            {
                double measure = MeasureString(element).Width;

                if (element.ActualWidth > 0)
                {
                    maxWidth = Math.Max(element.ActualWidth + element.Margin.Left + element.Margin.Right, maxWidth);
                    maxTextBoxMargin = Math.Max(maxTextBoxMargin, element.ActualWidth - measure);
                }

                textWidth = Math.Max(measure, textWidth);
            }

            // If nothing has been laid out yet, no width changes and the extra width stays
            // uncomputed.
            if (maxWidth > 0)
            {
                // Width of "MMMM" in the first control or the width difference between ActualWidth and measured, whichever is larger.
                // It will be different, for example, between text inputs and dropdowns.
                // As this is done just once, this should happen before any text changes.
                if (_extraWidth <= 0)
                {
                    if (firstControl != null)
                    {
                        // The first collected control may not be laid out yet; it still supplies
                        // the font for the "MMMM" minimum.
                        double mWidth = MeasureString(firstControl, "MMMM").Width;
                        maxTextBoxMargin = Math.Max(maxTextBoxMargin, mWidth);
                    }

                    _extraWidth = maxTextBoxMargin;
                }

                // Example: the widest text measures 95, the largest gap between an element's width
                // and its text is 40, and "MMMM" in the first control measures 50. The extra width
                // is then 50 and the shared width 145, so an element with margins of 5 and 5 is
                // set to 135.
                double controlWidth = textWidth + _extraWidth;

                foreach (FrameworkElement element in textControls)
                {
                    if (element.ActualWidth > 0)
                    {
                        element.Width = controlWidth - (element.Margin.Left + element.Margin.Right);
                    }
                }
            }
        }

        /// <summary>
        /// Each child that is a FrameworkElement is descended into according to its kind, and every
        /// one is then also tested as a possible text element. Children reachable only through
        /// other containers, such as a Border's child, are not visited, and a null panel adds
        /// nothing.
        /// </summary>
        private void GetTextControls(Panel form, List<FrameworkElement> textControls)
        {
            if (form != null)
            {
                for (int i = 0; i < form.Children.Count; i++)
                {
                    FrameworkElement element = form.Children[i] as FrameworkElement;

                    if (element != null)
                    {
                        if (element is Panel)
                        {
                            GetTextControls(element as Panel, textControls);
                        }
                        else if (element is HeaderedContentControl)
                        {
                            var headeredControl = element as HeaderedContentControl;
                            var content = headeredControl.Content;

                            if (content is Panel)
                            {
                                GetTextControls(content as Panel, textControls);
                            }
                            else if (content is FrameworkElement)
                            {
                                // Non-panel content goes to the FrameworkElement overload, which
                                // only tests that element itself.
                                GetTextControls(content as FrameworkElement, textControls);
                            }

                            Expander expander = element as Expander;

                            if (expander != null)
                            {
                                Panel headerPanel = expander.Header as Panel;

                                if (headerPanel != null)
                                {
                                    GetTextControls(headerPanel, textControls);
                                }
                            }
                        }
                        else if (element is CheckBox)
                        {
                            GetTextControls(element as CheckBox, textControls);
                        }
                        else
                        {
                            Panel userControlPanel = GetUserControlMasterPanel(element);

                            if (userControlPanel != null)
                            {
                                GetTextControls(userControlPanel, textControls);
                            }
                        }
                        // This call takes the FrameworkElement overload for every child, so
                        // TextBlocks are collected whichever branch ran above.
                        GetTextControls(element, textControls);
                    }
                }
            }
        }

        /// <summary>
        /// Collects a TextBlock whose lowercased name is at least two characters long and ends in
        /// 'd'; a one-letter name such as "d" is skipped.
        /// </summary>
        private void GetTextControls(FrameworkElement control, List<FrameworkElement> textControls)
        {
            string controlName = control.Name.ToLower();

            if (control is TextBlock && !string.IsNullOrEmpty(controlName) && controlName.Length > 1)
            {
                char lastChar = controlName[controlName.Length - 1];
                if (lastChar == 'd')
                {
                    textControls.Add(control);
                }
            }
        }

        /// <summary>
        /// Collects a CheckBox whose lowercased name has at least two characters and ends in 'e'.
        /// It also requires the parent to be a Panel and the next sibling to be a TextBox or a
        /// StackPanel whose first child is a TextBox. A CheckBox that is its panel's last child has
        /// no sibling and is skipped.
        /// </summary>
        private void GetTextControls(CheckBox checkBox, List<FrameworkElement> textControls)
        {
            string controlName = checkBox.Name.ToLower();

            if (!string.IsNullOrEmpty(controlName) && controlName.Length > 1)
            {
                char lastChar = controlName[controlName.Length - 1];
                if (lastChar == 'e')
                {
                    Panel parentPanel = checkBox.Parent as Panel;

                    if (parentPanel != null)
                    {
                        int index = parentPanel.Children.IndexOf(checkBox);
                        if (index >= 0 && index < parentPanel.Children.Count - 1)
                        {
                            var nextChild = parentPanel.Children[index + 1];
                            var nextStackPanel = nextChild as StackPanel;
                            if (nextStackPanel != null)
                            {
                                if (nextStackPanel.Children.Count > 0 && nextStackPanel.Children[0] is TextBox)
                                {
                                    textControls.Add(checkBox);
                                }
                            }
                            else if (nextChild as TextBox != null)
                            {
                                textControls.Add(checkBox);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for anything other than a UserControl, or when its name scope has no Panel
        /// under that name.
        /// </summary>
        private Panel GetUserControlMasterPanel(FrameworkElement element)
        {
            UserControl uc = element as UserControl;

            if (uc != null)
            {
                return uc.FindName(MasterPanelName) as Panel;
            }

            return null;
        }

        /// <summary>
        /// Yields 0 by 0 for controls that have no typeface here or no text, which keeps them from
        /// raising the text width. Text is measured with the current UI culture, left to right, at
        /// the control's font size.
        /// </summary>
        private Size MeasureString(FrameworkElement control, string textToUse = null)
        {
            Typeface typeface = GetTypeface(control);

            if (typeface != null)
            {
                string text = textToUse ?? GetText(control);

                if (!string.IsNullOrEmpty(text))
                {
                    FormattedText formattedText = new FormattedText(
                        text,
                        CultureInfo.CurrentUICulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        GetFontSize(control),
                        Brushes.Black
                    );

                    return new Size(formattedText.Width, formattedText.Height);
                }
            }

            return new Size(0, 0);
        }

        /// <summary>
        /// TextBlock, Label and CheckBox are the only types handled, in the same order as in
        /// GetFontSize and GetText; any other control gets null.
        /// </summary>
        private Typeface GetTypeface(FrameworkElement control)
        {
            TextBlock tb = control as TextBlock;
            if (tb != null)
            {
                return new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
            }
            else
            {
                Label lb = control as Label;
                if (lb != null)
                {
                    return new Typeface(lb.FontFamily, lb.FontStyle, lb.FontWeight, lb.FontStretch);
                }
                else
                {
                    CheckBox cb = control as CheckBox;
                    if (cb != null)
                    {
                        return new Typeface(cb.FontFamily, cb.FontStyle, cb.FontWeight, cb.FontStretch);
                    }
                }
            }

            return null;
        }

        private double GetFontSize(FrameworkElement control)
        {
            TextBlock tb = control as TextBlock;
            if (tb != null)
            {
                return tb.FontSize;
            }
            else
            {
                Label lb = control as Label;
                if (lb != null)
                {
                    return lb.FontSize;
                }
                else
                {
                    CheckBox cb = control as CheckBox;
                    if (cb != null)
                    {
                        return cb.FontSize;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Label and CheckBox content counts only when it is a string; other content becomes null
        /// and is measured as nothing.
        /// </summary>
        private string GetText(FrameworkElement control)
        {
            TextBlock tb = control as TextBlock;
            if (tb != null)
            {
                return tb.Text;
            }
            else
            {
                Label lb = control as Label;
                if (lb != null)
                {
                    return lb.Content as string;
                }
                else
                {
                    CheckBox cb = control as CheckBox;
                    if (cb != null)
                    {
                        return cb.Content as string;
                    }
                }
            }

            return string.Empty;
        }
    }
}
