/*
 * Declares how callers check for, open, size, and close a window bound to a view model.
 */
using sydeTro.RevitPlugin.ViewModel;

namespace sydeTro.RevitPlugin
{
    internal interface IWindowController
    {
        bool HaveOpenWindow();
        void OpenWindow(ViewModelBase viewmodel);
        void OpenWindowSized(ViewModelBase viewmodel);
        void CloseWindow();
        bool CefActivated { get; }

    }
}
