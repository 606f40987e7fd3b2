/*
 * Code-behind for the instance target view that passes tree selection and room toggles to the
 * InstanceTargetViewModel in DataContext. Each room's TextBlock carries its RoomVm as DataContext,
 * and both the Space key and a left click hand that RoomVm to CommandToggleSelection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sydeTro.RevitPlugin.ViewModel;
using sydeTro.RevitPlugin.ViewModel.Filter;

namespace sydeTro.RevitPlugin.View
{
    /// <summary>
    /// Interaction logic for InstanceTargetView.xaml
    /// </summary>
    public partial class InstanceTargetView : UserControl
    {
        public InstanceTargetView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only acts when DataContext is an InstanceTargetViewModel. A node that is not an Entity
        /// sets the detail entity to null.
        /// </summary>
        private void entityTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            InstanceTargetViewModel ctxt = DataContext as InstanceTargetViewModel;
            if (ctxt == null)
                return;

            ctxt.SelectedDetailEntity = e.NewValue as Model.Entities.Entity;
        }

        private void roomTarget_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Space toggles a room; any other key passes through untouched.
            if (e.Key == Key.Space)
            {
                InstanceTargetViewModel ctxt = DataContext as InstanceTargetViewModel;
                RoomVm rv = (sender as TextBlock).DataContext as RoomVm;

                ctxt.CommandToggleSelection.Execute(rv);

                // Setting Handled keeps the Space press from also being acted on by handlers
                // further up.
                e.Handled = true;
            }
        }

        private void roomTarget_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InstanceTargetViewModel ctxt = DataContext as InstanceTargetViewModel;
            RoomVm rv = (sender as TextBlock).DataContext as RoomVm;

            // A click toggles in the same way as Space, so both paths stay in step.
            ctxt.CommandToggleSelection.Execute(rv);

            e.Handled = true;
        }
    }
}
