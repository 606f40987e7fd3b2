/*
 * Code-behind for a WPF window that loads its XAML content and then subscribes a handler to its
 * DataContext changes.
 */
using System.Windows;

namespace sydeTro.RevitPlugin.View.Windows
{
	/// <summary>
	/// Interaction logic for SizedWindow.xaml
	/// </summary>
	public partial class SizedWindow : Window
	{
		public SizedWindow()
		{
			InitializeComponent();


			this.DataContextChanged += SizedWindow_DataContextChanged;
		}

		private void SizedWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}
	}
}
