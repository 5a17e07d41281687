// Stand-in for the outside library CalroVex.Utils (not available): the application object the controls reach
// through MainApp.App (idle scheduler, UI-thread marshalling, main form, preferences, user level).
using System;
using System.IO;
using System.Windows.Forms;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.Utils
{
    /// <summary>Holds the running application; the host sets App at start-up.</summary>
    public static class MainApp
    {
        public static IMainApplication App { get; set; }
    }

    public enum UserLevels
    {
        Standard,
        RID
    }

    public interface IMainApplication
    {
        IdleScheduler IdleScheduler { get; }
        bool InvokeRequiredForUI { get; }
        void BeginInvokeForUI(Delegate method, params object[] args);
        IWin32Window MainForm { get; }
        AppPrefs Prefs { get; }
        UserLevels UserLevel { get; }
    }

    public class MainApplication : IMainApplication, IVariablesApp
    {
        // Created on the constructing thread: calls are marshalled to that thread through its handle.
        private readonly Control _uiMarshaller;

        public MainApplication()
        {
            _uiMarshaller = new Control();
            IntPtr handle = _uiMarshaller.Handle;
            IdleScheduler = new IdleScheduler();
            Prefs = new AppPrefs();
            UserLevel = UserLevels.Standard;
        }

        public IdleScheduler IdleScheduler { get; private set; }

        public bool InvokeRequiredForUI
        {
            get { return _uiMarshaller.InvokeRequired; }
        }

        public void BeginInvokeForUI(Delegate method, params object[] args)
        {
            _uiMarshaller.BeginInvoke(method, args);
        }

        public IWin32Window MainForm { get; set; }

        public AppPrefs Prefs { get; set; }

        public UserLevels UserLevel { get; set; }

        public IVariablesHandler VariablesHandler { get; set; }
    }

    /// <summary>Application preferences: where the user's documents go.</summary>
    public class AppPrefs
    {
        /// <param name="documentsRoot">Folder for the application's documents; null means "CalroVex" under the user's documents.</param>
        public AppPrefs(string documentsRoot = null)
        {
            DocumentsRoot = documentsRoot ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CalroVex");
        }

        public string DocumentsRoot { get; private set; }

        /// <summary>The folder <paramref name="subFolder"/> under the documents root, created if missing.</summary>
        public string GetDocumentsPath(string subFolder)
        {
            string path = string.IsNullOrEmpty(subFolder) ? DocumentsRoot : Path.Combine(DocumentsRoot, subFolder);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
