// Stand-in for Telerik UI for WinForms' chart data types (Telerik.Charting, TelerikCommon):
// data points, the axis type and the series combine mode that CynoVo uses.
namespace Telerik.Charting
{
    public enum AxisType { First, Second }

    public enum ChartSeriesCombineMode { None, Cluster, Stack, Stack100 }

    public class DataPoint { }

    public class CategoricalDataPoint : DataPoint
    {
        public CategoricalDataPoint(double value, object category)
        {
            Value = value;
            Category = category;
        }

        public double Value { get; }
        public object Category { get; }
    }
}
