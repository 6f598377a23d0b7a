/*
 * Starts the app on Android: the single launcher activity, locked to portrait, sets the Forms
 * toolbar and tab layouts, initialises the HTML label, cached image and maps plugins along with
 * Xamarin.Forms, then hands control to the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Android;

namespace SelnoNia.Droid
{
    /// <summary>
    /// ConfigurationChanges keeps this activity alive on rotation and screen size changes, so
    /// OnCreate and LoadApplication are not rerun for them.
    /// </summary>
    [Activity(Label = "SelnoNia", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // These layouts must be set before base.OnCreate, which reads them to build the
            // toolbar and tabs.
            TabLayoutResource = SelnoNia.Droid.Resource.Layout.Tabbar;
            ToolbarResource = SelnoNia.Droid.Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            
            LabelHtml.Forms.Plugin.Droid.HtmlLabelRenderer.Initialize();
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            global::Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);

            // Comes after every Init above so that the shared App finds its renderers and maps
            // ready.
            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Only passes the result to the base class; no permission result is handled here.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
