/*
 * Code-behind for the main R&D page. The constructor takes the page's view model from the shared
 * manager, makes it the data context, hands it the chart control and fills the configuration-file
 * combo box from its list. Choosing a link method switches which settings regions are shown. The
 * receive box is emptied through the view model once it passes 1000 lines. Typing in the file
 * combo box filters its items. Loading the page sets a static flag on MainWindow.
 */
using brameBex.Managers;
using weldeTia;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Pages {
    /// <summary>
    /// RDMainPage.xaml 的交互逻辑
    /// </summary>
    public partial class RDMainPage : Page {
        //
        // Summary:
        //     视图模型集
        // Function:
        //     获取主页视图模型
        private RDPageViewModel mRDPageViewModel;
        /// <summary>
        /// Everything after InitializeComponent needs the named controls to exist. When the manager
        /// is null, the view model field stays unset and no data context, chart or combo source is
        /// set up.
        /// </summary>
        public RDMainPage() {
            InitializeComponent();
            //get  ViewModelsManager
            ViewModelsManager Manager = SystemHelper.GetViewModelsManager(false);
            if (Manager != null) {
                //get  RDPageViewModel
                mRDPageViewModel = Manager.GetRDPageViewModel();
                DataContext = mRDPageViewModel;
                // The chart control passed here is the one declared in the page markup, so this
                // call has to come after InitializeComponent.
                mRDPageViewModel.InitOnlineChart(mChart);
                // The combo box starts out bound to the view model's full list; the key-up search
                // later swaps in filtered copies.
                mCurrentXmlBinCombox.ItemsSource = mRDPageViewModel.mShowXmlBinModelList;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectionChanged can fire while InitializeComponent is still building the page,
            // before these region fields are assigned; the check skips that early call.
            if (mComboboxMethod != null && mSerialportRegion != null && mEthernetRegion != null) {
                // Index 0 shows the serial region plus the shared protocol region. Index 1 shows
                // Ethernet plus the same protocol region. Index 2 shows EtherCAT and its slaves
                // region. Index 3 shows CAN with the CAN protocol region, and index 4 shows CAN FD
                // with its protocol region. Any other index leaves visibility as it was.
                if (mComboboxMethod.SelectedIndex == 0) {
                    mSerialportRegion.Visibility = Visibility.Visible;
                    mEthernetRegion.Visibility = Visibility.Collapsed;
                    mProtolRegion.Visibility = Visibility.Visible;
                    mEthercatRegion.Visibility = Visibility.Collapsed;
                    mCANRegion.Visibility = Visibility.Collapsed;
                    mCANFDRegion.Visibility = Visibility.Collapsed;
                    mCanProtolRegion.Visibility = Visibility.Collapsed;
                    mCanFDProtolRegion.Visibility = Visibility.Collapsed;
                    mEthercatSlavesRegion.Visibility = Visibility.Collapsed;
                } else if (mComboboxMethod.SelectedIndex == 1) {
                    mSerialportRegion.Visibility = Visibility.Collapsed;
                    mEthernetRegion.Visibility = Visibility.Visible;
                    mProtolRegion.Visibility = Visibility.Visible;
                    mEthercatRegion.Visibility = Visibility.Collapsed;
                    mCANRegion.Visibility = Visibility.Collapsed;
                    mCanProtolRegion.Visibility = Visibility.Collapsed;
                    mCANFDRegion.Visibility = Visibility.Collapsed;
                    mCanFDProtolRegion.Visibility = Visibility.Collapsed;
                    mEthercatSlavesRegion.Visibility = Visibility.Collapsed;
                } else if (mComboboxMethod.SelectedIndex == 2) {
                    mSerialportRegion.Visibility = Visibility.Collapsed;
                    mEthernetRegion.Visibility = Visibility.Collapsed;
                    mProtolRegion.Visibility = Visibility.Collapsed;
                    mEthercatRegion.Visibility = Visibility.Visible;
                    mCANRegion.Visibility = Visibility.Collapsed;
                    mCanProtolRegion.Visibility = Visibility.Collapsed;
                    mCANFDRegion.Visibility = Visibility.Collapsed;
                    mCanFDProtolRegion.Visibility = Visibility.Collapsed;
                    mEthercatSlavesRegion.Visibility = Visibility.Visible;
                } else if (mComboboxMethod.SelectedIndex == 3) {
                    mSerialportRegion.Visibility = Visibility.Collapsed;
                    mEthernetRegion.Visibility = Visibility.Collapsed;
                    mProtolRegion.Visibility = Visibility.Collapsed;
                    mEthercatRegion.Visibility = Visibility.Collapsed;
                    mCANRegion.Visibility = Visibility.Visible;
                    mCanProtolRegion.Visibility = Visibility.Visible;
                    mCANFDRegion.Visibility = Visibility.Collapsed;
                    mCanFDProtolRegion.Visibility = Visibility.Collapsed;
                    mEthercatSlavesRegion.Visibility = Visibility.Collapsed;
                } else if (mComboboxMethod.SelectedIndex == 4) {
                    mSerialportRegion.Visibility = Visibility.Collapsed;
                    mEthernetRegion.Visibility = Visibility.Collapsed;
                    mProtolRegion.Visibility = Visibility.Collapsed;
                    mEthercatRegion.Visibility = Visibility.Collapsed;
                    mCANRegion.Visibility = Visibility.Collapsed;
                    mCanProtolRegion.Visibility = Visibility.Collapsed;
                    mCANFDRegion.Visibility = Visibility.Visible;
                    mCanFDProtolRegion.Visibility = Visibility.Visible;
                    mEthercatSlavesRegion.Visibility = Visibility.Collapsed;
                }
            }

        }
        private void mReceiveTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Once the text passes 1000 lines, the view model is asked to empty the received data,
            // which keeps the box from growing without limit.
            if (mReceiveTextBox.LineCount > 1000) {
                mRDPageViewModel.SetReceiveEmpty();
            }
            // Scrolling on every change keeps the newest received line in view.
            mReceiveTextBox.ScrollToEnd();
        }

        private void mCurrentXmlBinCombox_KeyUp(object sender, KeyEventArgs e) {
            // The search is case-insensitive and matches anywhere in FileName; for example, "cfg"
            // matches "MyCFG.xml". An entry with a null name is treated as empty, so it only
            // appears when the input is blank.
            var input = mCurrentXmlBinCombox.Text.Trim();
            ObservableCollection<XmlBinModel> searchData = new ObservableCollection<XmlBinModel>();

            if (string.IsNullOrEmpty(input)) {
                // Blank input puts back the view model's own collection, not a copy, so the full
                // list shows again.
                searchData = mRDPageViewModel.mShowXmlBinModelList;
            } else {
                List<XmlBinModel> itemDataLst = new List<XmlBinModel>(mRDPageViewModel.mShowXmlBinModelList);
                var collection = itemDataLst.FindAll(item => (item.FileName ?? "").ToLower().Contains(input.ToLower()));

                foreach (var item in collection) {
                    searchData.Add(item);
                }
            }

            mCurrentXmlBinCombox.ItemsSource = searchData;

            // Clearing a leftover selection can overwrite the editable text with that item's text,
            // so the typed input is written back right after.
            if (mCurrentXmlBinCombox.SelectedIndex != -1) {
                mCurrentXmlBinCombox.SelectedIndex = -1;
                mCurrentXmlBinCombox.Text = input;
            }
            mCurrentXmlBinCombox.IsDropDownOpen = true;

            // PART_EditableTextBox is the text box inside the combo box's template. Selecting zero
            // characters at its end puts the caret after the typed text, so the next key press
            // adds to it instead of replacing highlighted text.
            ComboBox comboBox = (ComboBox)sender;
            //确保当前可编辑
            if (comboBox.IsEditable && comboBox.IsKeyboardFocusWithin) {
                //已编辑的Text作为依赖参数得到TextBox
                if (comboBox.Template.FindName("PART_EditableTextBox", comboBox) is TextBox editableTextBox) {
                    editableTextBox.Select(editableTextBox.Text.Length, 0);
                }
            }

        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Marks on MainWindow's static G_init field that this page has finished loading.
            MainWindow.G_init = true;

        }

    }
}
