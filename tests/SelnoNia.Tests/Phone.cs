using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SelnoNia.Tests
{
    /// <summary>
    /// Runs the app as a user does: the launcher started as a process, fed commands on standard input,
    /// with a settings folder of its own. Returns what it printed.
    /// </summary>
    static class Phone
    {
        public static string Root { get; } = FindRoot();

        static string Configuration => new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        public static string Built(string project) =>
            Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");

        public static string Run(string server, string home, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Built("Launcher"));
            start.ArgumentList.Add(server);
            start.Environment["HOME"] = home ?? NewHome();
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var command in commands)
                process.StandardInput.WriteLine(command);
            process.StandardInput.Close();
            if (!process.WaitForExit(120_000))
            {
                process.Kill(true);
                throw new TimeoutException("the app did not end: " + output.Result);
            }
            return output.Result + error.Result;
        }

        public static string WithoutServer(params string[] commands) => Run("http://127.0.0.1:1/", null, commands);

        public static string NewHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "selnonia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        /// <summary>The screen printed after the given command (the last one when null).</summary>
        public static string Screen(string output, string afterCommand = null)
        {
            var screens = output.Split("\n> ");
            if (afterCommand == null)
                return screens.Last();
            return screens.Last(s => s.StartsWith(afterCommand + "\n"));
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "SelnoNia.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
