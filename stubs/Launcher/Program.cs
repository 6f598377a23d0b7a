// Stand-in for the phone's launcher: does what tapping the app's icon does. It points the app at the
// shop's server on this machine (the first argument), then starts the activity marked MainLauncher.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

string server = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
if (!server.EndsWith("/"))
    server += "/";
SelnoNia.App.SitoWeb = server + "app/";
SelnoNia.App.Upload = server + "uploads/";

var activity = Assembly.Load("SelnoNia.Droid").GetTypes()
    .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
ActivityThread.Main(activity);
