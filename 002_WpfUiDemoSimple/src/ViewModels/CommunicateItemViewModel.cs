/*
 * A bindable name and checked flag. IsSelected raises PropertyChanged only when its value actually
 * changes, while Name raises nothing, so bindings do not see later Name changes.
 */
using System.ComponentModel;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    /// <summary>
    /// 通信方式/协议选择项（测试验证页的复选框）
    /// </summary>
    public class CommunicateItemViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string Name { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
