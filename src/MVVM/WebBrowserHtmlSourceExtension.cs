/*
 * Shows an HTML string in a WebBrowser through an attached property, rendering each new non-empty
 * value with NavigateToString.
 */
using System.Windows;
using System.Windows.Controls;

namespace sydeTro.RevitPlugin.MVVM
{
    static class WebBrowserHtmlSourceExtension
    {
        /// <summary>
        /// The owner type is this class, so the property can be set on any element, but the change
        /// handler acts only on a WebBrowser.
        /// </summary>
        public static readonly DependencyProperty HtmlSourceProperty =
        DependencyProperty.RegisterAttached("HtmlSource", typeof(string), typeof(WebBrowserHtmlSourceExtension),
        new UIPropertyMetadata(null, HtmlSourcePropertyChanged));

        public static string GetHtmlSource(DependencyObject element)
        {
            return (string)element.GetValue(HtmlSourceProperty);
        }

        public static void SetHtmlSource(DependencyObject element, object value)
        {
            element.SetValue(HtmlSourceProperty, value);
        }

        public static void HtmlSourcePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser browser = target as WebBrowser;
            if (browser == null) return;

            // A null or empty value leaves the browser showing whatever it last displayed rather
            // than clearing it.
            if (e.NewValue == null || string.IsNullOrEmpty(e.NewValue.ToString()))
            {
            }
            else
                browser.NavigateToString(e.NewValue == null ? "" : e.NewValue.ToString());
        }
    }
}
