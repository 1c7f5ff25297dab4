using System.Collections.Generic;
using System.Globalization;

namespace Dalnoro.BLL
{
    /// <summary>
    /// The ETABS output table "Centers Of Mass And Rigidity" that the CM/CR panel (CynoVo.CMCRpanel) shows.
    /// </summary>
    public static class CentersofMassandRigidity
    {
        /// <summary>One row of the table: a storey's diaphragm with its centres of mass and rigidity, in metres.</summary>
        public class CentersofMassandRigidityTable
        {
            public string Story { get; set; }
            public string Diaphragm { get; set; }
            public double XCM { get; set; }
            public double YCM { get; set; }
            public double XCR { get; set; }
            public double YCR { get; set; }
        }

        /// <summary>The table's rows for the current model, in metres (read in kN-m; the model's units are set back after).</summary>
        public static List<CentersofMassandRigidityTable> Read()
        {
            var model = CurrentModel.SapModel;
            var units = model.GetPresentUnits();
            model.SetPresentUnits(ETABSv1.eUnits.kN_m_C);
            string[] keys = null, fields = null, data = null;
            int version = 0, n = 0;
            try
            {
                model.DatabaseTables.GetTableForDisplayArray("Centers Of Mass And Rigidity", ref keys, "", ref version, ref fields, ref n, ref data);
            }
            finally
            {
                model.SetPresentUnits(units);
            }
            var rows = new List<CentersofMassandRigidityTable>();
            if (fields == null || data == null) return rows;
            string Get(int row, string key) => data[row * fields.Length + System.Array.IndexOf(fields, key)];
            double Num(int row, string key) => double.Parse(Get(row, key), CultureInfo.InvariantCulture);
            for (int i = 0; i < n; i++)
                rows.Add(new CentersofMassandRigidityTable
                {
                    Story = Get(i, "Story"), Diaphragm = Get(i, "Diaphragm"),
                    XCM = Num(i, "XCM"), YCM = Num(i, "YCM"), XCR = Num(i, "XCR"), YCR = Num(i, "YCR")
                });
            return rows;
        }
    }
}
