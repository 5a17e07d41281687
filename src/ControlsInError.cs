/*
 * Marks WPF controls as in error by showing and blinking an error image placed near each control,
 * and reports whether any registered control is still visible. SetError and ClearError find the
 * image through FindErrorImageControl. They then register or unregister the control by name in the
 * base class's ControlsInError collection, which HasControlsInError scans. The object overloads
 * give callers without WPF types the same path, and anything that is not a Control is ignored.
 */
using System;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CalroVex.CommonComponents.FormHelper
{
    internal class WpfControlsInError : ScalarFormControlsInError
    {

        /// <summary>
        /// True as soon as one registered entry is a FrameworkElement whose own Visibility and
        /// every logical ancestor's Visibility are Visible. Errors in hidden or collapsed sections
        /// therefore do not count, and an empty or null collection gives false.
        /// </summary>
        public override bool HasControlsInError
        {
            get
            {
                bool retValue = false;
                if (ControlsInError is not null && ControlsInError.Count > 0)
                {
                    foreach (string key in ControlsInError.Keys)
                    {
                        FrameworkElement element = ControlsInError[key] as FrameworkElement;
                        if (element is not null)
                        {
                            if (IsControlVisible(element))
                            {
                                retValue = true;
                                break;
                            }
                        }
                    }
                }
                return retValue;
            }
        }

        public override void SetError(object control, string tooltipMessage)
        {
            Control wpfControl = control as Control;
            if (wpfControl is not null)
                SetError(wpfControl, tooltipMessage);
        }

        public override void ClearError(object control)
        {
            Control wpfControl = control as Control;
            if (wpfControl is not null)
                ClearError(wpfControl);
        }

        /// <summary>
        /// The control is registered only when its error image is found; without an image nothing
        /// is recorded. The blink runs only when the image was not already showing, so repeated
        /// calls on a control already in error just update the tooltip.
        /// </summary>
        public void SetError(Control control, string tooltipMessage)
        {
            Image image = FindErrorImageControl(control);
            if (image is not null)
            {
                bool imageVisible;
                if (!IsControlInError(control.Name))
                {
                    AddControlInError(control.Name, control);
                    imageVisible = false;
                }
                else
                    imageVisible = (image.Visibility == Visibility.Visible);

                image.Visibility = Visibility.Visible;
                image.ToolTip = tooltipMessage;
                if (!imageVisible)
                {
                    // Opacity fades from 1 to 0 in one second and back again, four times over:
                    // four blinks over eight seconds, ending fully opaque.
                    var doubleAnimation = new DoubleAnimation
                    {
                        From = 1,
                        To = 0,
                        AutoReverse = true,
                        Duration = new Duration(TimeSpan.FromSeconds(1)),
                        RepeatBehavior = new RepeatBehavior(4)
                    };
                    image.BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
                }

            }
        }

        /// <summary>
        /// The image's name is the control's name with its last character replaced by "X", so
        /// "SpeedV" looks for "SpeedX"; an empty name makes Substring throw.
        /// </summary>
        private Image FindErrorImageControl(Control control)
        {
            string nameOfErrorControl = control.Name.Substring(0, control.Name.Length - 1) + "X";
            Image errorControl = null;

            FrameworkElement searchInThis = control;

            // Searches the control's siblings, and one level into sibling panels, then climbs to
            // the parent and repeats. It stops when the image is found or when a parent is not a
            // Panel, which ends the search with null.
            do
            {
                var parent = searchInThis.Parent as Panel;
             
                if (parent is not null)
                {
                    foreach (FrameworkElement element in parent.Children)
                    {
                        if (element == searchInThis)
                            continue;

                        if (IsControlErrorImage(element, nameOfErrorControl, ref errorControl))
                            break;

                        var panel = element as Panel;

                        if (panel is not null && panel.Children.Count > 0)
                        {
                            foreach (FrameworkElement childElement in panel.Children)
                            {
                                if (IsControlErrorImage(childElement, nameOfErrorControl, ref errorControl))
                                    break;
                            }
                        }
                    }
                }
                searchInThis = parent;
            } while (searchInThis is not null && errorControl is null);
            return errorControl;
        }

        private static bool IsControlErrorImage(FrameworkElement element, string nameOfErrorControl, ref Image errorControl)
        {
            var image = element as Image;
            if ((image != null) && (image.Name == nameOfErrorControl))
            {
                errorControl = element as Image;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collapses the image and unregisters the control; when no image is found the control
        /// stays registered.
        /// </summary>
        public void ClearError(Control control)
        {
            Image image = FindErrorImageControl(control);
            if (image is not null)
            {
                image.Visibility = Visibility.Collapsed;
                RemoveControlInError(control.Name);
            }
        }

        /// <summary>
        /// Follows Parent, the logical parent, so a control counts as visible only if it and every
        /// FrameworkElement above it are Visible; Hidden is treated like Collapsed.
        /// </summary>
        private bool IsControlVisible(FrameworkElement control)
        {
            bool isVisible = (control.Visibility == Visibility.Visible);
            FrameworkElement element = control.Parent as FrameworkElement;
            while (isVisible && element is not null)
            {
                isVisible = (element.Visibility == Visibility.Visible);
                element = element.Parent as FrameworkElement;
            }
            return isVisible;
        }
    }
}
