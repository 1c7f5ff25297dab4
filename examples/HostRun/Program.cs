using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ETABSv1;

namespace HostRun
{
    /// <summary>
    /// Plays ETABS's part and no more: opens a model file in the ETABSv1 stand-in, shows a plain main
    /// window and calls the plug-in's Main, as ETABS does when its plug-in command is clicked.
    /// </summary>
    static class Program
    {
        sealed class Callback : cPluginCallback
        {
            public void Finish(int iVal) => Console.WriteLine("plug-in finished: " + iVal);
        }

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: HostRun.exe <model.json>");
                return 2;
            }
            cSapModel model = new SapModelFile();
            if (model.File.OpenFile(Path.GetFullPath(args[0])) != 0)
            {
                Console.Error.WriteLine("cannot open model " + args[0]);
                return 1;
            }
            Application.EnableVisualStyles();
            var main = new Form { Text = "ETABS - " + Path.GetFileName(args[0]), Size = new Size(1100, 720) };
            main.Shown += (s, e) =>
            {
                cPluginCallback callback = new Callback();
                new DalnoroMohaseb.cPlugin().Main(ref model, ref callback);
            };
            Application.Run(main);
            return 0;
        }
    }
}
