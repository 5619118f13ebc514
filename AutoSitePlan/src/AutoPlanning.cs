/*
 * Registers a Rhino command that opens the FileManagerUI main window once per session. It creates
 * a WPF Application if none exists, parents the window to Rhino, and sets a shared running flag
 * that later runs check.
 */
using FileManagerUI;
using FileManagerUI.Tools;
using Rhino;
using Rhino.Commands;
using System.Windows.Interop;
using System.Windows;
using System.Reflection;
using ViewModel;



namespace AutoSitePlan
{
    [CommandStyle(Rhino.Commands.Style.ScriptRunner)]
    public class AutoPlanning:Command
    {
        public AutoPlanning() { Instance = this; }

        public static AutoPlanning Instance { get;private set; }

        public override string EnglishName => "StartAutoPlanning";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A second run only reshows the stored window and returns Cancel.
            if (GlobalSetting.ApplicationIsRunning)
            {
                RhinoApp.WriteLine("强排工具已启动");
                PageManager.MainWindow.Show();
                return Result.Cancel;
            }

            if (Application.Current == null)
            {
                Application app = new Application();
                // Explicit shutdown keeps the application alive when the window is closed.
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }

            Application.ResourceAssembly = Assembly.Load("FileManagerUI");

            PageManager.MainWindow = new FileManagerUI.MainWindow();
            PageManager.MainWindow.Show();

            var hwnd = RhinoApp.MainWindowHandle();
            var helper = new WindowInteropHelper(PageManager.MainWindow);
            // Owning the window by Rhino's main window handle keeps it above Rhino.
            helper.Owner = hwnd;

            GlobalSetting.ApplicationIsRunning = true;

            return Result.Success;
        }
    }
}
