/*
 * Plain data holders for plotted time series and sensor readings. RealtimePlotData keeps one named
 * series both as arrays and as growable lists. Its DeepCopy gives a snapshot that later changes to
 * the source cannot affect. AutoRealtimePlotData shares one time array across several named
 * series. CanAllData groups three value pairs with flags marking which are present, and
 * TemperatureModel holds six readings and a temperature, each both as text and as double.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Wpf.Ui.Demo.Simple.Models
{
    public class RealtimePlotData
    {
        public string Name { get; set; }
        public DateTime[] T { get; set; }
        public double[] Data { get; set; }
        public string Unit { get; set; }
        public List<DateTime> DateTimeList { get; set; }
        public List<double> DataList { get; set; }
        /// <summary>
        /// The arrays start null while the lists start empty. Code reading T or Data must therefore
        /// check for null, but it can append to the lists directly.
        /// </summary>
        public RealtimePlotData()
        {
            Name = "";
            T = null;
            Data = null;
            Unit = "";
            DateTimeList = new List<DateTime>();
            DataList = new List<double>();
        }
        /// <summary>
        /// Arrays and lists are copied element by element, and a null array stays null. Strings are
        /// shared, which is harmless because they are immutable.
        /// </summary>
        public RealtimePlotData DeepCopy()
        {
            return new RealtimePlotData
            {
                Name = this.Name,
                T = this.T?.ToArray(), // 如果T不为null，则创建副本，否则保持null
                Data = this.Data?.ToArray(), // 如果Data不为null，则创建副本，否则保持null
                Unit = this.Unit,
                DateTimeList = new List<DateTime>(this.DateTimeList), // 创建新列表并复制元素
                DataList = new List<double>(this.DataList) // 创建新列表并复制元素
            };
        }
    }

    public class AutoRealtimePlotData
    {
        public DateTime[] T { get; set; }
        /// <summary>
        /// Public field mapping a series name to its values. It starts empty, while T starts null.
        /// </summary>
        public Dictionary<string, double[]> Data;

        public AutoRealtimePlotData()
        {
            T = null;
            Data = new Dictionary<string, double[]>();
        }
    }

    public class CanData
    {
        public float value1 { get; set; }
        public float value2 { get; set; }
        public CanData()
        { }
    }

    public class CanAllData
    {
        public CanData fxfyvalue { get; set; }
        public CanData fzmxvalue { get; set; }
        public CanData mymzvalue { get; set; }
        public bool hasfxfyvalue { get; set; }
        public bool hasmymzvalue { get; set; }
        public bool hasfzmxvalue { get; set; }

        /// <summary>
        /// Only the flags are set here. The three CanData members stay null until assigned, so
        /// reading one whose flag is false can return null.
        /// </summary>
        public CanAllData()
        {
            hasfxfyvalue = false;
            hasmymzvalue = false;
            hasfzmxvalue = false;
        }
    }

    public class TemperatureModel
    {
        public string FX { get; set; }
        public string FY { get; set; }
        public string FZ { get; set; }
        public string MX { get; set; }
        public string MY { get; set; }
        public string MZ { get; set; }
        public double dTemperature { get; set; }
        public double dFX { get; set; }
        public double dFY { get; set; }
        public double dFZ { get; set; }
        public double dMX { get; set; }
        public double dMY { get; set; }
        public double dMZ { get; set; }
        public string Temperature { get; set; }
        public TemperatureModel()
        { }
    }
}
