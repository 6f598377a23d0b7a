/*
 * Subclasses WebView without adding any behavior, giving it a distinct type.
 */
using Xamarin.Forms;

namespace SelnoNia.Models
{
    public class ExtendedWebView : WebView
    {
        public ExtendedWebView() { }
    }
}
