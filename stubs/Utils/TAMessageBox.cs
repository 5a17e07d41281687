// Stand-in for the outside library CalroVex.Utils (not available): the application's message box.
using System.Windows.Forms;

namespace CalroVex.Utils
{
    public static class TAMessageBox
    {
        /// <summary>Shows a WinForms message box (note: title before text); an empty <paramref name="helpFile"/> means no Help button.</summary>
        public static DialogResult Show(IWin32Window owner, string title, string text, MessageBoxButtons buttons,
            MessageBoxIcon icon, string helpFile)
        {
            if (string.IsNullOrEmpty(helpFile))
            {
                return MessageBox.Show(owner, text, title, buttons, icon);
            }
            return MessageBox.Show(owner, text, title, buttons, icon, MessageBoxDefaultButton.Button1, 0, helpFile);
        }
    }
}
