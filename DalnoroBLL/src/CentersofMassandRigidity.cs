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
    }
}
