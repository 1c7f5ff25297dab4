using System;

namespace Dalnoro.BLL
{
    /// <summary>
    /// The project record's saved state of the centres-of-mass-and-rigidity check (KMData.CMCRDataBLL).
    /// </summary>
    [Serializable]
    public class CMCRDataBLL
    {
        public CMCRDataBLL()
        {
        }
    }
}
