/*
 * Declares the Rhino plug-in class, whose constructor stores the created object in a static
 * Instance property for access from other code.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;

namespace AutoSitePlan
{
    public class AutoSitePlanPlugin : PlugIn
    {
        public AutoSitePlanPlugin()
        {
            Instance = this;
        }

        ///<summary>Gets the only instance of the AutoSitePlan plug-in.</summary>
        public static AutoSitePlanPlugin Instance
        {
            get; private set;
        }
    }
}
