using System;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace HostExample
{
    /// <summary>
    /// Does the host's part, on the Rhino stand-in: loads the plug-in and runs the
    /// StartAutoPlanning command as Rhino does when the user types it. Where WPF cannot run, the
    /// command stops where it creates the window.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var plugIn = new AutoSitePlan.AutoSitePlanPlugin();
            PlugIn.Load(plugIn, out string message);
            var command = new AutoSitePlan.AutoPlanning();
            try
            {
                Result result = Command.Run(command, RhinoDoc.ActiveDoc, RunMode.Interactive);
                Console.WriteLine(command.EnglishName + ": " + result);
                return result == Result.Success ? 0 : 1;
            }
            catch (Exception e) when (e is TypeLoadException || e is System.IO.FileNotFoundException || e is TypeInitializationException)
            {
                Console.WriteLine(command.EnglishName + " stopped where it creates the window, which needs WPF: " + e.Message);
                return 2;
            }
        }
    }
}
