namespace Wpf.Ui.Demo.Simple.ViewModels
{
    /// <summary>
    /// RW DS2431 窗口的视图模型；窗口只有拖动和关闭，没有绑定的成员。
    /// </summary>
    public class RWDS2431ViewModel
    {
    }
}
