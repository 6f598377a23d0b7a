// Stand-in for the HtmlLabel plug-in, which NuGet does not serve here: a Label whose Text is HTML.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
    }
}

namespace LabelHtml.Forms.Plugin.Droid
{
    public static class HtmlLabelRenderer
    {
        public static void Initialize()
        {
        }
    }
}
