using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dalnoro.BLL;

namespace CynoVoExample
{
    /// <summary>
    /// The CynoVo control library in one window: a model file opened in the ETABSv1 stand-in, its centres of mass
    /// and rigidity shown for one storey in a CMCRpanel, and a LoadBox.
    /// Arguments: [model file, examples/models/cmcr-four-storey.json when not given] [storey, the table's first when not given].
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../models/cmcr-four-storey.json");
            ETABSv1.cSapModel model = new ETABSv1.SapModelFile();
            if (model.File.OpenFile(Path.GetFullPath(path)) != 0) { Console.Error.WriteLine("cannot open " + path); return; }
            CurrentModel.SapModel = model;

            var rows = CentersofMassandRigidity.Read();
            string storey = args.Length > 1 ? args[1] : rows[0].Story;
            var panel = new CynoVo.CMCRpanel { Dock = DockStyle.Fill };
            panel.FillRadPage(rows.First(r => r.Story == storey), rows);
            panel.FillChart(rows);
            panel.ImageClickedEvent += (s, e) => Console.WriteLine("picture clicked");

            var loads = new CynoVo.LoadBox { Dock = DockStyle.Bottom, LoadLabelText = "Dead", SeismicRadioButtonChecked = "False", OtherRadioButtonChecked = "True" };
            loads.AddItemValueChanged += (text, list) => { list.Items.Add(text.Text.Trim()); text.Text = ""; };
            loads.ItemsValueChanged += changed => Console.WriteLine("loads: " + string.Join(", ", loads.MyLoadRadCheckedDropDownList.Items.Select(i => i.Text)));

            var form = new Form { Text = "DalnoroMohaseb - CM/CR - " + Path.GetFileName(path), Width = 700, Height = 560 };
            form.Controls.Add(panel);
            form.Controls.Add(loads);
            Application.Run(form);
        }
    }
}
