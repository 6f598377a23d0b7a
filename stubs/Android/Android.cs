// Stand-in for Android (Mono.Android), which can't run here: the types the app's Android head names,
// and the activity start that the phone's launcher triggers.
using System;
using System.IO;
using System.Threading;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Activity
    {
        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    /// <summary>
    /// What the system does when the app's icon is tapped: creates the activity on the UI thread, runs
    /// its OnCreate, then keeps the UI thread's loop going until the app ends.
    /// </summary>
    public static class ActivityThread
    {
        public static void Main(Type activityType)
        {
            var looper = Android.OS.Looper.Prepare();
            looper.Post(() => ((Activity)Activator.CreateInstance(activityType)).OnCreate(null));
            looper.Loop();
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Environment
    {
        /// <summary>The phone's shared storage: a folder in the user's home on this machine.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "sdcard");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Android.Content
{
    public class Intent
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

// MainActivity imports these namespaces; a namespace exists for another assembly only with a type in it.
namespace Android.Views
{
    internal static class Namespace
    {
    }
}

namespace Android.Widget
{
    internal static class Namespace
    {
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = path;
        }

        public string AbsolutePath { get; }
    }
}
