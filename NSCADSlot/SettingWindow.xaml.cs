/*
 * Code-behind for the settings window, which only loads its XAML layout.
 */
using System.Windows;

namespace NSCADSlot
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
        }
    }
}
