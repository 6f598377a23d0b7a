using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SelnoNia.Tests
{
    /// <summary>
    /// Runs the app as a user does: the launcher started as a process, fed commands on standard input,
    /// with a home folder of its own, so its settings.ini is apart from every other run.
    /// </summary>
    static class Phone
    {
        public static string Root { get; } = FindRoot();

        static string Configuration => new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        public static string Built(string project) =>
            Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");

        /// <summary>Starts the app against the given server, types the commands, and returns what it showed.</summary>
        public static Session Run(string server, string home, params string[] commands)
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
            var session = new Session(output.Result + error.Result);
            Assert.DoesNotContain("the app has stopped", session.Output);
            return session;
        }

        /// <summary>The app with the shop's server on this machine.</summary>
        public static Session Walk(params string[] commands) => Run(ShopServer.Url, null, commands);

        /// <summary>The settings the app saved in that home folder.</summary>
        public static string Settings(string home) => File.ReadAllText(Path.Combine(home, "settings.ini"));

        public static string NewHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "selnonia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "SelnoNia.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>What one run of the app printed: the first screen, then what followed each command.</summary>
    sealed class Session
    {
        readonly string[] chunks;

        public Session(string output)
        {
            Output = output;
            chunks = output.Split("\n> ");
        }

        public string Output { get; }

        public string Start => chunks[0];

        /// <summary>What the app showed after the command at that index, the command's own line left out.</summary>
        public string After(int command)
        {
            string chunk = chunks[command + 1];
            return chunk.Substring(chunk.IndexOf('\n') + 1).TrimEnd('\n') + "\n";
        }
    }
}
