using System.Windows.Controls;

namespace sydeTro.RevitPlugin.View.Portal
{
    /// <summary>
    /// Interaction logic for PortalSelectionView.xaml
    /// </summary>
    public partial class PortalSelectionView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the controls declared in the XAML; named elements exist only
        /// after it runs.
        /// </summary>
        public PortalSelectionView()
        {
            InitializeComponent();
        }
    }
}
