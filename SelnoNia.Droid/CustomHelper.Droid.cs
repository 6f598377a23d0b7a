/*
 * Android implementations of the shared web request, file download and file access interfaces,
 * registered with the Xamarin.Forms DependencyService by the assembly attributes so that shared
 * code can resolve them. CustomWebRequest wraps HttpWebRequest as a create, then optional write,
 * then read sequence. DownloadHelper starts a background WebClient download and calls the caller's
 * action with its sender when the download ends. FileHelper maps names to device paths and reads,
 * writes and deletes text files. Request and file methods report failure by returning false rather
 * than throwing, and the download helper discards its exceptions.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using SelnoNia.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(SelnoNia.Droid.CustomWebRequest))]
[assembly: Xamarin.Forms.Dependency(typeof(SelnoNia.Droid.FileHelper))]
[assembly: Xamarin.Forms.Dependency(typeof(SelnoNia.Droid.DownloadHelper<SelnoNia.Models.CustomImage>))]

namespace SelnoNia.Droid
{
    /// <summary>
    /// Holds one request and its response between calls, so Create must run before WriteToStream or
    /// GetResponse, and one instance serves one request at a time: the shared instance serves the
    /// UI thread, and each load off it fetches one of its own (DependencyFetchTarget.NewInstance).
    /// </summary>
    public class CustomWebRequest : ICustomWebRequest
    {
        /// <summary>
        /// Set by Create and used by WriteToStream and GetResponse; it stays null until Create
        /// runs.
        /// </summary>
        private HttpWebRequest httpJsonPost;
        /// <summary>
        /// Replaced only by a successful GetResponse; a failed call leaves the earlier response in
        /// place.
        /// </summary>
        private HttpWebResponse httpJsonResponse;

        public CustomWebRequest()
        { }

        public void WriteToStream(byte[] buffer, int offset, int length)
        {
            using (var oStream = httpJsonPost.GetRequestStream())
            {
                oStream.Write(buffer, 0, length);
            }
        }

        public void Create(string requestUriString, string contentType, string Method, long Length = -1)
        {
            httpJsonPost = (HttpWebRequest)WebRequest.Create(requestUriString);

            httpJsonPost.ContentType = contentType;
            httpJsonPost.Method = Method;
            // -1 is the "no length" sentinel: Create(url, "application/json", "POST") leaves
            // ContentLength unset, while Create(url, type, "POST", 120) sets it to 120.
            if (Length != -1)
            {
                httpJsonPost.ContentLength = Length;
            }
        }

        public bool GetResponse(out string response)
        {
            try
            {
                // HttpWebRequest throws WebException for error status codes as well as for network
                // failures, so both reach the catch and return false.
                httpJsonResponse = (HttpWebResponse)httpJsonPost.GetResponse();

                using (StreamReader httpStreamReader = new StreamReader(httpJsonResponse.GetResponseStream()))
                {
                    response = httpStreamReader.ReadToEnd();
                }
                return true;
            }
            catch (Exception exc)
            {
                // On failure the exception text takes the place of a body, so only the return
                // value tells success from failure.
                response = exc.Message;
                return false;
            }
        }
    }

    class DownloadHelper<T> : IDownloadHelper<T>
    {
        /// <summary>
        /// Only the latest call's action and sender are kept; a download started earlier that
        /// finishes later invokes this latest pair.
        /// </summary>
        private Action<T> _action;
        T _sender;

        public DownloadHelper()
        {}

        public void downloadFile(string url, string destName, T sender, Action<T> action)
        {
            _action = action;
            _sender = sender;

            WebClient webClient = new WebClient();	
            try
            {
                webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                // Returns at once while the file is written to destName in the background. Only
                // exceptions raised while starting, such as a malformed url rejected by the Uri
                // constructor, are caught here.
                webClient.DownloadFileAsync(new Uri(url), destName);
            }
            catch (Exception)
            {
            }
        }
        void WebClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                // Runs however the download ended; e is not read, so the action fires after a
                // cancelled or failed download too, and anything it throws is discarded.
                _action.Invoke(_sender);
            }
            catch (Exception)
            {
            }
        }
    }

    class FileHelper : IFileHelper
    {
        public FileHelper()
        { }

        public bool FileExists(string fileName)
        {
            // File.Exists returns false, rather than throwing, for null, empty or inaccessible
            // paths.
            return File.Exists(fileName);
        }

        public string getExternalPath(string fileName)
        {
            // Resolves under the device's shared external storage root; if fileName is already
            // absolute, Path.Combine returns it unchanged.
            return Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, fileName);
        }

        public string getPath(string fileName)
        {
            // The app's home folder: Personal on Android, the user's profile under .NET, where
            // Personal is a Documents folder that need not exist.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), fileName);
        }

        public bool LoadFile(string filePath, out string fileData)
        {
            try
            {
                StreamReader sr = new StreamReader(filePath);
                fileData = sr.ReadToEnd();
                sr.Close();
                return true;
            }
            catch (Exception exc)
            {
                // As with GetResponse, a false return leaves the error message in fileData.
                fileData = exc.Message;
                return false;
            }
        }

        public bool SaveFile(string filePath, string fileData, bool bAppend = false)
        {
            try
            {
                // With bAppend false an existing file is overwritten; a missing file is created
                // either way. The writer is closed even when writing fails.
                using (StreamWriter sw = new StreamWriter(filePath, bAppend))
                {
                    sw.Write(fileData);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteFile(string filePath)
        {
            try
            {
                // File.Delete does not throw for an absent file, so deleting a missing file still
                // returns true; a missing directory or a locked file returns false.
                File.Delete(filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
