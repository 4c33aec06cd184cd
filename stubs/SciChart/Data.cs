// Stand-in for the SciChart charting library (not served): the data side, i.e. ranges, XY data series
// that really keep their points (capped to FifoCapacity, oldest dropped first) and IComparable.ToDouble.

namespace SciChart.Data.Model
{
    public class DoubleRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }
    }
}

namespace SciChart.Core.Extensions
{
    public static class IComparableExtensions
    {
        public static double ToDouble(this IComparable comparable)
        {
            return Convert.ToDouble(comparable);
        }
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
    }

    public class XyDataSeries<TX, TY> : IDataSeries where TX : IComparable where TY : IComparable
    {
        public string SeriesName { get; set; }
        /// <summary>Most points kept; null keeps them all.</summary>
        public int? FifoCapacity { get; set; }
        public List<TX> XValues { get; } = new List<TX>();
        public List<TY> YValues { get; } = new List<TY>();
        public int Count => XValues.Count;

        public void Append(TX x, TY y)
        {
            XValues.Add(x);
            YValues.Add(y);
            if (FifoCapacity > 0 && XValues.Count > FifoCapacity)
            {
                int drop = XValues.Count - FifoCapacity.Value;
                XValues.RemoveRange(0, drop);
                YValues.RemoveRange(0, drop);
            }
        }

        /// <summary>Removes every point; releaseMemory also gives back the lists' storage.</summary>
        public void Clear(bool releaseMemory)
        {
            XValues.Clear();
            YValues.Clear();
            if (releaseMemory)
            {
                XValues.TrimExcess();
                YValues.TrimExcess();
            }
        }
    }
}
