/*
 * Code-behind for the entity tree view that passes tree selection and type toggles to the
 * EntityViewModel in DataContext; the Space key and a left click on a type both send that type's
 * TypeVm to the same toggle command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.ViewModel;
using sydeTro.RevitPlugin.ViewModel.Filter;

namespace sydeTro.RevitPlugin.View
{
    /// <summary>
    /// Interaction logic for EntityView.xaml
    /// </summary>
    public partial class EntityView : UserControl
    {
        public EntityView()
        {
            InitializeComponent();
        }

        private void entityTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            EntityViewModel ctxt = DataContext as EntityViewModel;
            if (ctxt == null) return;

            // A tree node that is not an Entity sets the detail entity to null.
            ctxt.SelectedDetailEntity = e.NewValue as Entity;   
        }

        private void typeTarget_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Space toggles a type; other keys are left to the control.
            if (e.Key == Key.Space)
            {
                EntityViewModel ctxt = DataContext as EntityViewModel;
                TypeVm tv = (sender as TextBlock).DataContext as TypeVm;
                ctxt.CommandToggleSelection.Execute(tv);
                e.Handled = true;
            }
        }

        private void typeTarget_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EntityViewModel ctxt = DataContext as EntityViewModel;
            TypeVm tv = (sender as TextBlock).DataContext as TypeVm;
            ctxt.CommandToggleSelection.Execute(tv);
            // Marking the click handled keeps handlers further up the tree from also acting on it.
            e.Handled = true;
        }
    }
}
