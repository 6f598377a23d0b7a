/*
 * Declares the platform services that shared code resolves through DependencyService. One is an
 * HTTP request that is created first, then written to, then read back. One downloads a file and
 * reports completion through a callback. One handles local file paths and storage, reporting
 * success as a bool.
 */
using System;
using Xamarin.Forms;


namespace SelnoNia.Helpers
{
    public interface ICustomWebRequest
    {
        /// <summary>
        /// The defaults describe a form-encoded POST; a Length of -1 means no length is given.
        /// </summary>
        void Create(string requestUriString, string contentType = "application/x-www-form-urlencoded", string Method = "POST", long Length = -1);
        void WriteToStream(byte[] buffer, int offset, int length);

        bool GetResponse(out string response);
    }

    public interface IDownloadHelper<T>
    {
        /// <summary>
        /// The sender is passed back to onCompleted, so the callback can act on the object that
        /// asked for the download.
        /// </summary>
        void downloadFile(string url, string destName, T sender, Action<T> onCompleted);
    }

    public interface IFileHelper
    {
        String getPath(String fileName);
        String getExternalPath(String fileName);
        bool LoadFile(String filePath, out String fileData);
        bool SaveFile(String filePath, String fileData, bool bAppend = false);
        bool DeleteFile(String filePath);

        bool FileExists(String fileName);
    }
}
