namespace LanleVan.ProjectInfo.Model
{
    /// <summary>The Edition-5 design rows: SDS, SD1 and the seismic design category.</summary>
    public sealed class DesignRows
    {
        /// <summary>
        /// SDC is kept as an integer category; SDS and SD1 stay unrounded until formatted.
        /// </summary>
        public DesignRows(double sds, double sd1, int sdc)
        {
            Sds = sds;
            Sd1 = sd1;
            Sdc = sdc;
        }

        public double Sds { get; }

        public double Sd1 { get; }

        public int Sdc { get; }
    }
}
