using System;
using System.Threading;
using Android.OS;
using Xamarin.Forms;
using Xunit;

namespace SelnoNia.Tests
{
    /// <summary>
    /// The stand-in platform in this test process, as the phone runs it: its UI thread, Forms.Init, the
    /// app pointed at the test's server, and a home folder of its own for the files the helpers keep.
    /// </summary>
    static class StandInPlatform
    {
        static readonly Lazy<string> home = new Lazy<string>(Start);

        public static string Home => home.Value;

        static string Start()
        {
            string folder = Phone.NewHome();
            System.Environment.SetEnvironmentVariable("HOME", folder);
            App.SitoWeb = ShopServer.Url + "app/";
            App.Upload = ShopServer.Url + "uploads/";
            // The head holds the helpers that DependencyService finds among the loaded assemblies.
            _ = typeof(SelnoNia.Droid.MainActivity).Assembly;
            using var ready = new ManualResetEventSlim();
            new Thread(() =>
            {
                var looper = Looper.Prepare();
                Forms.Init(null, null);
                ready.Set();
                looper.Loop();
            }) { IsBackground = true }.Start();
            ready.Wait();
            return folder;
        }

        /// <summary>Runs the work on the UI thread and returns its result.</summary>
        public static T OnUiThread<T>(Func<T> work)
        {
            _ = Home;
            return Device.InvokeOnMainThreadAsync(work).Result;
        }

        public static void OnUiThread(Action work) => OnUiThread(() => { work(); return true; });

        /// <summary>Waits until the condition, read on the UI thread, holds.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !OnUiThread(condition); i++)
                Thread.Sleep(50);
            Assert.True(OnUiThread(condition), "the platform never reached the expected state");
        }
    }
}
