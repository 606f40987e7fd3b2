using System.Windows.Controls;

namespace sydeTro.RevitPlugin.View.Settings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the controls declared in the XAML; named elements exist only
        /// after it runs.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
