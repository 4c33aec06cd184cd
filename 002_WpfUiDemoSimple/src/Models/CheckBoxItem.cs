/*
 * Models one channel checkbox kept in step with the shared RDPageViewModel.CheckBoxItems list,
 * which is laid out in groups of seven: six channel items, then one item whose DisplayName
 * contains "Row". Checking a row item pushes its state to its six channels. Changing a channel
 * saves it to the settings file and recomputes its row item.
 */
using Wpf.Ui.Demo.Simple.ViewModels;
using System.ComponentModel;

namespace Wpf.Ui.Demo.Simple.Models
{
    public class CheckBoxItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so all instances share them: childChaneFlag stops a row item that a channel is
        /// updating from pushing back down, and parentChaneFlag stops each channel that a row item
        /// is setting from recomputing the row.
        /// </summary>
        private static bool childChaneFlag = false;
        private static bool parentChaneFlag = false;
        private bool _isEnabled = true;
        private bool _isChecked;

        //通道号
        public int ChannelIndex { get; set; }

        //CheckBoxIndex
        public int CheckBoxIndex { get; set; }

        //通道名称
        public string DisplayName { get; set; }

        //选中状态
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    // Row items are never saved to the settings file; only channel items are,
                    // under section "Default" keyed by DisplayName.
                    if (DisplayName.Contains("Row"))
                    {
                        //父级被选中时，全部子级也选中
                        if (RDPageViewModel.InitCheckBox)
                        {
                            if (CheckBoxIndex > 0)
                            {
                                if (!childChaneFlag)
                                {
                                    parentChaneFlag = true;
                                    // CheckBoxIndex is one-based, so a row item with CheckBoxIndex
                                    // 7 loops i from 0 to 5, setting the six list entries before
                                    // its own entry at position 6.
                                    for (int i = CheckBoxIndex - 7; i < CheckBoxIndex - 1; i++)
                                    {
                                        RDPageViewModel.CheckBoxItems[i].IsChecked = _isChecked;
                                    }
                                    parentChaneFlag = false;
                                }

                            }
                        }
                    }
                    else
                    {
                        RDPageViewModel.mIniParserHelper.WriteBool("Default", DisplayName, _isChecked);
                        //当子级状态有改变时，判断父级是否需要选中
                        //子级全部选中时，父级也选中，反之
                        if (RDPageViewModel.InitCheckBox)
                        {
                            if (CheckBoxIndex > 0)
                            {
                                if (!parentChaneFlag)
                                {
                                    childChaneFlag = true;
                                    bool isAllChecked = true;
                                    // For CheckBoxIndex 3, index is 0, begIndex 1 and endIndex 7,
                                    // so entries 0 to 5 are tested and entry 6, the row item, is
                                    // set to whether all six are checked.
                                    int index = (CheckBoxIndex - 1) / 7;
                                    int begIndex = index * 7 + 1;
                                    int endIndex = (index + 1) * 7;
                                    for (int i = begIndex; i < endIndex; i++)
                                    {
                                        if (!RDPageViewModel.CheckBoxItems[i - 1].IsChecked)
                                            isAllChecked = false;
                                    }
                                    // The row setter sees childChaneFlag set and changes only
                                    // itself; an unchanged value does nothing.
                                    RDPageViewModel.CheckBoxItems[endIndex - 1].IsChecked = isAllChecked;
                                    childChaneFlag = false;
                                }

                            }
                        }
                    }
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }
        public bool IsEnabled 
        { 
            get 
            {
                return _isEnabled;
            }
            set 
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsSelectRow { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
