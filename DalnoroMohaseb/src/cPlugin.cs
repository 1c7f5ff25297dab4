/*
 * Serves as the entry point ETABS calls: Info supplies the plug-in's name, and Main passes the
 * model and callback on to Launcher.Start.
 */
using ETABSv1;

namespace DalnoroMohaseb
{
    /// <summary>The plug-in class that ETABS loads and calls.</summary>
    public class cPlugin : cPluginContract
    {
        public int Info(ref string Text)
        {
            Text = "DalnoroMohaseb";
            return 0;
        }

        public void Main(ref cSapModel SapModel, ref cPluginCallback ISapPlugin)
        {
            Launcher.Start(SapModel, ISapPlugin);
        }
    }
}
