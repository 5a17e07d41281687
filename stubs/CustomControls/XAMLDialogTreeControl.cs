// Stand-in for the outside library CalroVex.Misc.CustomControls.XAMLDialogTreeControl (not available): the WPF
// dialog controls and interfaces the WPF form helper recognises; plain CLR properties (WPF doesn't run here).
using System;
using System.Windows.Controls;

namespace CalroVex.Misc.CustomControls.XAMLDialogTreeControl
{
    /// <summary>Text box whose value is checked against another range or with forced sign flags.</summary>
    public class TextBoxWithModifiedRange : TextBox
    {
        public string OverriddenRangeId { get; set; }
        public int OverriddenFlags { get; set; }
        public string MatchSignWith { get; set; }
        public string OnlyOverrideIfChecked { get; set; }
        public string RelatedControlName { get; set; }
    }

    /// <summary>Text box whose tooltip replaces or extends the range tooltip.</summary>
    public class TextBoxWithToolTipOverride : TextBox
    {
        public string OverrideTip { get; set; }
        public string AppendTip { get; set; }
    }

    public interface IQuickPlot
    {
        string ImageGuidText { get; }
        Guid ImageGuid { get; set; }
        string Text { set; }
        string PlotData { set; }
    }

    public class QuickPlot : UserControl, IQuickPlot
    {
        public string ImageGuidText { get; set; }
        public Guid ImageGuid { get; set; }
        public string Text { get; set; }
        public string PlotData { get; set; }
    }

    public interface ISpecialEnable
    {
        bool Enabled { set; }
    }

    public class CSuperCombo : ComboBox
    {
    }

    public interface IEquationEdit
    {
        object EditControl { get; }
        string Text { set; }
    }

    /// <summary>Equation editor: a text box shown as the control's content.</summary>
    public class EquationEdit : UserControl, IEquationEdit
    {
        private readonly TextBox _textBox = new TextBox();

        public EquationEdit()
        {
            Content = _textBox;
        }

        public object EditControl
        {
            get { return _textBox; }
        }

        public string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }
    }

    public interface IErrorDisplay
    {
        string Text { set; }
    }
}
