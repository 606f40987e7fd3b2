using System.Windows.Controls;

namespace sydeTro.RevitPlugin.View
{
	/// <summary>
	/// Interaction logic for MainView.xaml
	/// </summary>
	public partial class MainView : UserControl
	{
		/// <summary>
		/// InitializeComponent builds the controls declared in the XAML; named elements exist only
		/// after it runs.
		/// </summary>
		public MainView()
		{
			InitializeComponent();
		}
	}
}
