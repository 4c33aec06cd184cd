using System.Windows.Media.Imaging;

namespace Wpf.Ui.Demo.Simple.Models
{
    /// <summary>
    ///  通信测试截图模型
    /// </summary>
    public class CommunicateScreenshotModel
    {
        /// <summary>
        /// 图片文件路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 图片文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 图片数据
        /// </summary>
        public BitmapSource ImageData { get; set; }
    }
}
