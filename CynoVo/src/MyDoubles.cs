/*
 * Delegates to Math.Round, which rounds midpoints to even: Round(0.125, 2) gives 0.12.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace CynoVo
{
    [StandardModule()]
    internal sealed class MyDoubles
    {
        public static double Round(double Value, int No)
        {
            return System.Math.Round(Value, No);
        }
    }
}
