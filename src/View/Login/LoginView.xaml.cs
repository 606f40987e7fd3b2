/*
 * Code-behind for the login view that copies the password box text into LoginViewModel.Password on
 * every change.
 */
using System.Windows;
using System.Windows.Controls;
using sydeTro.RevitPlugin.ViewModel.Login;

namespace sydeTro.RevitPlugin.View.Login
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void passbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LoginViewModel ctxt = DataContext as LoginViewModel;
            if (ctxt == null)
                return;

            // PasswordBox.Password is not a bindable property, so the value is pushed across by
            // hand here.
            ctxt.Password = passbox.Password;
        }
    }
}
