/*
 * Holds a WPF element together with a name, both fixed at construction and exposed read-only.
 */
using System.Windows;

namespace CalroVex.CommonComponents.FormHelper
{
    public class WPFScalarFormErrorData
    {
        private readonly FrameworkElement _element;
        private readonly string           _name;

        /// <summary>
        /// Neither argument is checked, so null values are stored as given.
        /// </summary>
        public WPFScalarFormErrorData(FrameworkElement element, string name)
        {
            _element = element;
            _name    = name;
        }

        public FrameworkElement Element
        {
            get { return _element; }
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
