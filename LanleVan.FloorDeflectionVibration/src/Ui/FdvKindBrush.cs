/*
 * Maps a kind string bound in the window to a frozen brush. Verdict words get fixed red, amber,
 * green or grey, and any other string takes the report's band colour, so the window and the report
 * colour a kind the same way. The conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LanleVan.FloorDeflectionVibration.Report;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>The colour of a verdict, bar or band kind, as the report colours it.</summary>
    public sealed class FdvKindBrush : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "over": case "fail": return DrawingCanvas.B("#D0463B");
                case "near": case "attention": case "outOfScope": return DrawingCanvas.B("#E0A000");
                case "ok": case "pass": return DrawingCanvas.B("#2E9E5B");
                case "notChecked": case "none": case null: return DrawingCanvas.B("#9AA5B1");
                // A value that is not a string became null and took the grey case, so here value
                // is always a string, treated as a band name.
                default: return DrawingCanvas.B(FdvReportSvg.BandColor((string)value));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
