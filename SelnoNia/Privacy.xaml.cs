/*
 * Page code-behind that loads its compiled XAML, then opts into the iOS safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;


namespace SelnoNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Privacy : ContentPage
	{
		public Privacy ()
		{
			InitializeComponent ();

            // Keeps page content inside the iOS safe area, clear of the notch and home indicator.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
