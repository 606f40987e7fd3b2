using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using sydeTro.RevitPlugin.MVVM.Resources;
using sydeTro.RevitPlugin.View.Windows;
using sydeTro.RevitPlugin.ViewModel;

namespace sydeTro.RevitPlugin
{
    /// <summary>
    /// Shows the add-in's single window. Opening a view model closes the window already open, and
    /// windows are modeless so that Revit keeps serving external events while one is shown.
    /// </summary>
    internal class WindowController : IWindowController
    {
        private SizedWindow window;
        private ViewModelBase viewModel;

        /// <summary>
        /// The embedded browser is WPF's WebBrowser; no Chromium browser is used.
        /// </summary>
        public bool CefActivated => false;

        public bool HaveOpenWindow()
        {
            return window != null;
        }

        /// <summary>
        /// A large window of fixed initial size, for the portal.
        /// </summary>
        public void OpenWindow(ViewModelBase viewmodel)
        {
            Open(viewmodel, w =>
            {
                w.Width = 1200;
                w.Height = 800;
            });
        }

        /// <summary>
        /// A window that takes the size of its content, for the small forms.
        /// </summary>
        public void OpenWindowSized(ViewModelBase viewmodel)
        {
            Open(viewmodel, w => w.SizeToContent = SizeToContent.WidthAndHeight);
        }

        public void CloseWindow()
        {
            SizedWindow current = window;
            Forget();
            if (current != null)
                current.Close();
        }

        private void Open(ViewModelBase viewmodel, Action<SizedWindow> setSize)
        {
            // The old window goes first: the resources are rebuilt below and it would lose them.
            CloseWindow();
            ApplicationResourcesBuilder.EnsureApplicationResources();

            SizedWindow created = new SizedWindow();
            setSize(created);
            // The window binds its title to the view model's Title.
            created.DataContext = viewmodel;

            // Keeps the window above Revit's main window.
            new WindowInteropHelper(created).Owner = Process.GetCurrentProcess().MainWindowHandle;

            window = created;
            viewModel = viewmodel;
            viewModel.CloseRequested += ViewModel_CloseRequested;
            window.Closed += Window_Closed;

            window.Show();
        }

        /// <summary>
        /// The view model asked to be closed (e.g. its close command).
        /// </summary>
        private void ViewModel_CloseRequested(object sender, EventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// The user closed the window; a window already replaced is ignored.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, window))
                Forget();
        }

        private void Forget()
        {
            if (viewModel != null)
                viewModel.CloseRequested -= ViewModel_CloseRequested;
            if (window != null)
                window.Closed -= Window_Closed;

            viewModel = null;
            window = null;
        }
    }
}
