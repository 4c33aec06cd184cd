/*
 * Code-behind for the validation page. The constructor fetches and initializes the page's view
 * model, binds the test-record combo box to it, and subscribes to two view model events. One event
 * restores the combo's full item list, and the other copies the selected record's name into its
 * text. Typing in the combo box filters records by name. Both kinds of channel check box pass
 * their item to the view model. The scan box splits comma-separated barcode text into a serial
 * number and a product type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.ViewModels;
using Path = System.IO.Path;


namespace Wpf.Ui.Demo.Simple.Views.Pages {
    /// <summary>
    /// TestValidationPage.xaml 的交互逻辑
    /// </summary>
    public partial class TestValidationPage : System.Windows.Controls.Page {
        //
        // Summary:
        //     视图模型集
        // Function:
        //     获取主页视图模型
        private TestValidationViewModel mTestValidationViewModel;
        public TestValidationPage() {
            InitializeComponent();
            //get  ViewModelsManager
            brameBex.Managers.ViewModelsManager Manager = brameBex.Managers.SystemHelper.GetViewModelsManager(false);
            if (Manager != null) {
                //get  TestValidationViewModel
                mTestValidationViewModel = Manager.GetTestValidationViewModel();
                DataContext = mTestValidationViewModel;
                mTestValidationViewModel.Init();
                mCurrentTestCombox.ItemsSource = mTestValidationViewModel.mShowTestRecordModelList;
                // ResetDataSourceEvent lets the view model put back the unfiltered list after a search
                // has replaced ItemsSource with a filtered copy.
                mTestValidationViewModel.ResetDataSourceEvent += ResetItemsSource;
                mTestValidationViewModel.UpdateDataEvent += UpdateItems;
            }
        }
        /// <summary>
        /// 下拉框模糊搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_KeyUp(object sender, KeyEventArgs e) {
            // The filter works like the configuration-file search: a case-insensitive substring
            // match on TestName, with null names treated as empty and blank input restoring the
            // full list.
            var input = mCurrentTestCombox.Text.Trim();
            ObservableCollection<TestRecordModel> searchData = new ObservableCollection<TestRecordModel>();

            if (string.IsNullOrEmpty(input)) {
                searchData = mTestValidationViewModel.mShowTestRecordModelList;
            } else {
                List<TestRecordModel> itemDataLst = new List<TestRecordModel>(mTestValidationViewModel.mShowTestRecordModelList);
                var collection = itemDataLst.FindAll(item => (item.TestName ?? "").ToLower().Contains(input.ToLower()));

                foreach (var item in collection) {
                    searchData.Add(item);
                }
            }

            mCurrentTestCombox.ItemsSource = searchData;

            // Clearing a leftover selection can replace the typed text, so the input is written
            // back right away.
            if (mCurrentTestCombox.SelectedIndex != -1) {
                mCurrentTestCombox.SelectedIndex = -1;
                mCurrentTestCombox.Text = input;
            }
            mCurrentTestCombox.IsDropDownOpen = true;

            System.Windows.Controls.ComboBox comboBox = (System.Windows.Controls.ComboBox)sender;
            //确保当前可编辑
            if (comboBox.IsEditable && comboBox.IsKeyboardFocusWithin) {
                //已编辑的Text作为依赖参数得到TextBox
                if (comboBox.Template.FindName("PART_EditableTextBox", comboBox) is System.Windows.Controls.TextBox editableTextBox) {
                    // Puts the caret at the end of the typed text so the next key press adds to
                    // it.
                    editableTextBox.Select(editableTextBox.Text.Length, 0);
                }
            }
        }

        private void ResetItemsSource() {
            mCurrentTestCombox.ItemsSource = mTestValidationViewModel.mShowTestRecordModelList;
        }

        private void UpdateItems() {
            // Relies on the combo box holding a TestRecordModel selection when the view model
            // raises UpdateDataEvent.
            var item = mCurrentTestCombox.SelectedItem as TestRecordModel;
            mCurrentTestCombox.Text = item.TestName;
        }

        private void HandleCheckBoxSelection(System.Windows.Controls.CheckBox checkBox, bool isChecked) {
            // Checking and unchecking both lead to the same OnItemSelected call; the check state
            // is not passed on.
            var communicate = checkBox?.DataContext as CommunicateItemViewModel;
            if (communicate != null) {
                mTestValidationViewModel.OnItemSelected(communicate);
            }
        }

        private void ConmunicateCheckBox_Checked(object sender, RoutedEventArgs e) {
            HandleCheckBoxSelection(sender as System.Windows.Controls.CheckBox, true);
        }

        private void ConmunicateCheckBox_Unchecked(object sender, RoutedEventArgs e) {
            HandleCheckBoxSelection(sender as System.Windows.Controls.CheckBox, false);
        }

        private void ProtolCheckBox_Checked(object sender, RoutedEventArgs e) {
            ProtolHandleCheckBoxSelection(sender as System.Windows.Controls.CheckBox, true);
        }
        private void ProtolCheckBox_Unchecked(object sender, RoutedEventArgs e) {
            ProtolHandleCheckBoxSelection(sender as System.Windows.Controls.CheckBox, false);
        }
        private void ProtolHandleCheckBoxSelection(System.Windows.Controls.CheckBox checkBox, bool isChecked) {
            // Protocol check boxes also bind to CommunicateItemViewModel items. They make the same
            // call on check and uncheck, without the check state.
            var protol = checkBox?.DataContext as CommunicateItemViewModel;
            if (protol != null) {
                mTestValidationViewModel.OnProtolItemSelected(protol);
            }
        }
        private void btnClearScan_Click(object sender, RoutedEventArgs e) {
            // Clearing the box and moving focus back to it makes the next scan land in it.
            mScanBox.Text = "";

            mScanBox.Focus();
        }

        private void mScanBox_TextChanged(object sender, TextChangedEventArgs e) {
            // This runs on every text change, so text typed one character at a time reaches
            // SetScanData as soon as a second comma appears. At least three comma-separated fields
            // are needed: "SN123,TypeA,X" gives serial "SN123" and type "TypeA", while
            // "SN123,TypeA" is ignored.
            if (!string.IsNullOrEmpty(mScanBox.Text)) {
                char[] delimiters = { ',' };

                string[] words = mScanBox.Text.Split(delimiters);
                if (words.Length > 2) {
                    string sn = words[0];
                    string productType = words[1];
                    mTestValidationViewModel.SetScanData(productType, sn);
                }
            }
        }
    }
}
