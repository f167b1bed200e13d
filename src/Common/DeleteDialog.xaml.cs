/*
 * Confirmation panel for removing a device. ShowDialog stores the device and shows the control;
 * Confirm hides it and hands the stored device to the global DeleteDevice callback; Cancel
 * discards the device.
 */
using System.Windows;
using System.Windows.Controls;
using VisibilityWPF.DTO;

namespace VisibilityWPF.Common
{
    /// <summary>
    /// DeleteDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteDialog : UserControl
    {
        private MyDevice myDevice { get; set; }
        public DeleteDialog()
        {
            InitializeComponent();
            ConfirmButton.Click += (s, e) =>
            {
                Visibility = Visibility.Collapsed;
                // The callback runs before myDevice is cleared so that it receives the device.
                // When no handler is set, nothing is deleted.
                Appsetting.appsetting.DeleteDevice?.Invoke(myDevice);
                this.myDevice = null;
            };
            CancelButton.Click += (s, e) =>
            {
                this.myDevice = null;
                this.Visibility = Visibility.Collapsed;
            };
        }
        public void ShowDialog(MyDevice device)
        {
            myDevice = device;
            Visibility = Visibility.Visible;
        }
    }
}
