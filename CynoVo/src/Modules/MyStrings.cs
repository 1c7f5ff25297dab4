/*
 * Normalises keyboard input by lower-casing a string and replacing each shifted symbol with its
 * unshifted counterpart on a US keyboard, so "Ab!@" becomes "ab12" and "{x}" becomes "[x]". Each
 * Strings.Replace call starts at position 1, replaces every occurrence (count -1) and compares in
 * binary mode, so matching is exact. No replacement character is searched for by a later call, so
 * the order of the calls does not change the result.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace CynoVo.Modules
{
    [StandardModule]
    sealed internal class MyStrings
    {
        public static string RemoveShift(string mShift)
        {
            // Lower-casing first means letters need no mapping, and only symbols are listed below.
            mShift = Strings.LCase(mShift);
            mShift = Strings.Replace(mShift, "!", "1", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "@", "2", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "#", "3", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "$", "4", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "%", "5", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "^", "6", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "&", "7", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "*", "8", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "(", "9", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, ")", "0", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "_", "-", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "+", "=", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "{", "[", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "}", "]", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "|", @"\", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, ":", ";", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "<", ",", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, ">", ".", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "?", "/", 1, -1, CompareMethod.Binary);
            mShift = Strings.Replace(mShift, "\"", "'", 1, -1, CompareMethod.Binary);
            return mShift;
        }
    }
}
