using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using sydeTro.RevitPlugin.ViewModel;

namespace sydeTro.RevitPlugin.View
{
    /// <summary>
    /// Interaction logic for BrowserView.xaml
    /// </summary>
    public partial class BrowserView : UserControl
    {
        private BrowserViewModel viewModel;

        // Address the browser last reported, so that writing it back to the view model does not
        // navigate again.
        private string shownUrl;

        public BrowserView()
        {
            InitializeComponent();

            DataContextChanged += BrowserView_DataContextChanged;
            Loaded += BrowserView_Loaded;
            Unloaded += BrowserView_Unloaded;
        }

        /// <summary>
        /// A new view model replaces the old one; its page is opened at once if the view is shown.
        /// </summary>
        private void BrowserView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Detach();
            if (IsLoaded)
                Attach();
        }

        /// <summary>
        /// Opens the view model's page when the view is first shown.
        /// </summary>
        private void BrowserView_Loaded(object sender, RoutedEventArgs e)
        {
            Attach();
        }

        /// <summary>
        /// A view taken out of the window stops following its view model.
        /// </summary>
        private void BrowserView_Unloaded(object sender, RoutedEventArgs e)
        {
            Detach();
        }

        private void Attach()
        {
            Detach();
            viewModel = DataContext as BrowserViewModel;
            if (viewModel == null)
                return;

            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            if (!string.Equals(viewModel.Url, shownUrl))
                NavigateTo(viewModel.Url);
        }

        private void Detach()
        {
            if (viewModel != null)
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            viewModel = null;
        }

        /// <summary>
        /// A Url set by the view model (e.g. the home command) is opened; one reported by the
        /// browser itself is not.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(BrowserViewModel.Url) || viewModel == null)
                return;

            if (!string.Equals(viewModel.Url, shownUrl))
                NavigateTo(viewModel.Url);
        }

        /// <summary>
        /// Every page opened from here carries the portal token.
        /// </summary>
        private void NavigateTo(string url)
        {
            Uri address;
            if (!Uri.TryCreate(url, UriKind.Absolute, out address))
                return;

            browser.Navigate(address, null, null, string.Format("x-auth-token: {0}\r\n", viewModel.Token));
        }

        /// <summary>
        /// A product export is not shown: it is cancelled here and downloaded by DownloadExport.
        /// </summary>
        private void browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (viewModel == null || e.Uri == null || !e.Uri.IsAbsoluteUri)
                return;

            if (!e.Uri.LocalPath.Contains(BrowserViewModel.PRODUCT_DOWNLOAD_TRIGGER_LOCALPATH_PIECE))
                return;

            e.Cancel = true;
            DownloadExport(e.Uri, viewModel);
        }

        /// <summary>
        /// Records the address reached in the view model, which keeps the home command up to date.
        /// </summary>
        private void browser_Navigated(object sender, NavigationEventArgs e)
        {
            if (viewModel == null || e.Uri == null)
                return;

            shownUrl = e.Uri.ToString();
            viewModel.Url = shownUrl;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Downloads the export on a worker thread with the same token header as the pages, and
        /// hands the stream and its Content-Disposition to the view model.
        /// </summary>
        private void DownloadExport(Uri address, BrowserViewModel target)
        {
            string token = target.Token;
            Task.Run(() =>
            {
                try
                {
                    WebRequest request = WebRequest.Create(address);
                    request.Headers.Add("x-auth-token", token);
                    using (WebResponse response = request.GetResponse())
                    {
                        target.HandleDownload(response.GetResponseStream(), response.Headers["Content-Disposition"] ?? string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(
                        "Le téléchargement du produit a échoué : " + ex.Message,
                        "Téléchargement", MessageBoxButton.OK, MessageBoxImage.Warning)));
                }
            });
        }
    }
}
