/*
 * Code-behind for a XAML page compiled at build time; the constructor only builds its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitPage : ContentPage
	{
        public WaitPage()
		{
			InitializeComponent();
		}
	}
}
