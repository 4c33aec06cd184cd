/*
 * Carries the settings and results of a weight-increase test. It holds six axis flags (FX through
 * MZ), the full-scale value, the applied weight in newtons, three error figures, a direction
 * label, and an observable list of IncreaseWeightModel entries.
 */
using System.Collections.ObjectModel;


namespace Wpf.Ui.Demo.Simple.Models
{


    /// <summary>
    /// 增重测试模型类
    /// </summary>
    
    public class IncreaseWeightConfigModel
    {
        public bool FX { get; set; }
        public bool FY { get; set; }
        public bool FZ { get; set; }
        public bool MX { get; set; }
        public bool MY { get; set; }
        public bool MZ { get; set; }

        /// <summary>
        /// 满量程值
        /// </summary>
        public double FullScale { get; set; }
        /// <summary>
        /// 实加重量 单位N
        /// </summary>
        public double ActualWeight { get; set; }
        public double LoadingError { get; set; }
        public double FullScaleError { get; set; }
        public double SelfError { get; set; }
        public string TestDirection { get; set; }
        /// <summary>
        /// 电压增重数据列表
        /// </summary>
        public ObservableCollection <IncreaseWeightModel> IncreaseWeightModelList { get; set; }

        /// <summary>
        /// Clears all six axis flags and creates an empty collection, so a new instance can be
        /// bound and added to at once. Numbers stay 0 and TestDirection stays null.
        /// </summary>
        public IncreaseWeightConfigModel()
        {
           
            FX = false;
            FY = false; 
            FZ = false; 
            MX = false; 
            MY = false; 
            MZ = false;
            IncreaseWeightModelList = new ObservableCollection <IncreaseWeightModel>();
        }


    }
}
