using System.Windows.Controls;

namespace sydeTro.RevitPlugin.View
{
	/// <summary>
	/// Interaction logic for EntityDetailView.xaml
	/// </summary>
	public partial class EntityDetailView : UserControl
	{
		/// <summary>
		/// InitializeComponent builds the controls declared in the XAML; named elements exist only
		/// after it runs.
		/// </summary>
		public EntityDetailView()
		{
			InitializeComponent();
		}
	}
}
