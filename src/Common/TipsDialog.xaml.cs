/*
 * A confirmation overlay: Cancel only hides it, and Confirm ends the whole process at once with
 * exit code 0.
 */
using System.Windows;
using System.Windows.Controls;

namespace VisibilityWPF.Common
{
    /// <summary>
    /// TipsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TipsDialog : UserControl
    {
        public TipsDialog()
        {
            this.InitializeComponent();
            this.CancelButton.Click += delegate (object s, RoutedEventArgs e)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            };
            this.ConfirmButton.Click += delegate (object s, RoutedEventArgs e)
            {
                // Environment.Exit ends the process right away, without closing the windows in the
                // usual way first.
                System.Environment.Exit(0);
            };
        }
    }
}
