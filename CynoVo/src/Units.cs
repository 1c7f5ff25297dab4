/*
 * Converts a length between units named by abbreviation through UnitsNet; for example,
 * ConvUnitLength(1, "m", "cm") returns 100.
 */
using Microsoft.VisualBasic.CompilerServices;
using UnitsNet;

namespace CynoVo
{
    [StandardModule]
    sealed internal class Units
    {
        public static double ConvUnitLength(double Val, string FromUnit, string ToUnit)
        {
            return UnitConverter.ConvertByAbbreviation(Val, "Length", FromUnit, ToUnit);
        }
    }
}
