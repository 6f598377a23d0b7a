/*
 * An Image that shows the picture named by CustomSource. An empty source shows a placeholder, and
 * a source starting with http is cached locally, named after the last path segment of Destination.
 * Any other value is treated as a local file. Changing either bindable property reruns the load
 * through OnPropertyChanged. While a download runs, IsDownloading is true and a loader image is
 * shown. Exceptions are swallowed, so a failed load leaves the previous Source on screen.
 */
using SelnoNia.Helpers;
using System;
using Xamarin.Forms;

namespace SelnoNia.Models
{
    public class CustomImage : Image
    {
        public static BindableProperty DestinationProperty = BindableProperty.Create("Destination", typeof(string), typeof(CustomImage), "", BindingMode.TwoWay,(BindableObject b, object v) =>	{	return true;	},
            (b,o,n)=>{ ((CustomImage)b).Destination = (string)n; });

        /// <summary>
        /// Starts true (see constructor) and turns false once a load has set a final Source.
        /// </summary>
        bool _isDownloading;
        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { _isDownloading = value; OnPropertyChanged(nameof(IsDownloading)); }
        }

        public string Destination
        {
            get { return (string)GetValue(DestinationProperty); }
            set { SetValue(DestinationProperty, value); }
        }

        public static BindableProperty CustomSourceProperty = BindableProperty.Create("CustomSource", typeof(string), typeof(CustomImage), null, BindingMode.TwoWay, (BindableObject b, object v) => { return true; },
            (b, o, n) => { ((CustomImage)b).CustomSource = (string)n; });

        public string CustomSource
        {
            get { return (string)GetValue(CustomSourceProperty); }
            set { SetValue(CustomSourceProperty, value); }
        }

        private void LoadImage(string _Source, string _Destination)
        {
            if (String.IsNullOrEmpty(_Source))
            {
                Source = ImageSource.FromFile("placeholder.png"); 
                IsDownloading = false;
                return;
            }

            // ToLower makes the test case-insensitive, and "https" also matches because it starts
            // with "http".
            if (_Source.ToLower().StartsWith("http"))
            {
                IFileHelper fileHelper = DependencyService.Get<IFileHelper>();

                // Destination is non-empty here, because OnPropertyChanged only calls in with an
                // http source when Destination is set.
                string[] v = _Destination.Split('/');
                string filename = v[v.Length - 1];
                string completePath = fileHelper.getPath(filename);

                if (fileHelper.FileExists(completePath))
                {
                    try
                    {

                        IsDownloading = false;
                        Source = ImageSource.FromFile(completePath);
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    IsDownloading = true;
                    Source = ImageSource.FromFile("loaderholder.png");
                    try
                    {
                        // NewInstance gives each image its own downloader rather than the shared
                        // DependencyService instance.
                        DependencyService.Get<IDownloadHelper<CustomImage>>(DependencyFetchTarget.NewInstance).downloadFile(_Source, 
                                                            completePath, this, (CustomImage sender) => {
                            try
                            {
                                // The path is recomputed from the sender's Destination at
                                // completion time. If Destination changed during the download,
                                // this loads the file named by the new value.
                                string[] destParts = sender.Destination.Split('/');
                                string destFileName = destParts[destParts.Length - 1];
                                string realPath = fileHelper.getPath(destFileName);
                                sender.Source = ImageSource.FromFile(realPath);
                                sender.IsDownloading = false;
                            }
                            catch (Exception)
                            {
                            }
                        });

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                try
                {
                    Source = ImageSource.FromFile(_Source);
                    IsDownloading = false;
                }
                catch (Exception)
                {

                }
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only these two properties trigger a reload; IsDownloading and Source changes also
            // pass through here but are ignored.
            if (propertyName.Equals("Destination") || propertyName.Equals("CustomSource"))
            {
                string _Destination = Destination;
                string _CustomSource = CustomSource;

                // Loads whenever Destination is set, or the source is null or not http. An http
                // source with no Destination waits, because it has no cache file name yet.
                if (!String.IsNullOrEmpty(_Destination) || (_CustomSource == null || !_CustomSource.ToLower().StartsWith("http")))
                {
                    try
                    {
                        LoadImage(_CustomSource, _Destination);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public CustomImage()
        {
            // Set on the field so construction raises no property change.
            _isDownloading = true;
        }
    }
}
