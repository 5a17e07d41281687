// Stand-in for the outside library CalroVex.Utils (not available): a host menu command handed to controls,
// which tell whether it is enabled.
namespace CalroVex.Utils
{
    public class MenuItemWrapper
    {
        public MenuItemWrapper(string menuCmd)
        {
            MenuCmd = menuCmd;
            Enabled = true;
        }

        public string MenuCmd { get; private set; }

        public bool Enabled { get; set; }
    }
}
