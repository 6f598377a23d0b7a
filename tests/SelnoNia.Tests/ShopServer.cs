using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace SelnoNia.Tests
{
    /// <summary>The shop's server (stubs/server), started once for the tests on a free port of this machine.</summary>
    static class ShopServer
    {
        static readonly Lazy<string> url = new Lazy<string>(Start);

        public static string Url => url.Value;

        /// <summary>Posts a form to one of the server's endpoints, as the app does, and returns the reply.</summary>
        public static string Post(string endpoint, string form)
        {
            using var http = new HttpClient();
            var body = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            return http.PostAsync(Url + "app/" + endpoint, body).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The cart code in a reply or in saved settings.</summary>
        public static string CartCode(string json) => System.Text.RegularExpressions.Regex.Match(json, "\"CodiceCarrello\":\"(\\w+)\"").Groups[1].Value;

        /// <summary>A user of its own for a test that changes what the server keeps: its email, password and phone.</summary>
        public static (string Email, string Password, string Phone, int Id) NewUser()
        {
            string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            string id = Post("registrazione_utente.php", "Nome=Anna&Cognome=Verdi&Email=" + email + "&Password=segreta&Telefono=3400000000&Pubblicita=0");
            return (email, "segreta", "3400000000", int.Parse(id));
        }

        static string Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string address = "http://127.0.0.1:" + port + "/";

            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
            start.ArgumentList.Add(Phone.Built("server"));
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(address);
            var process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(); } catch (InvalidOperationException) { } };

            using var http = new HttpClient();
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    http.PostAsync(address + "app/strutture.php", new StringContent("")).Result.EnsureSuccessStatusCode();
                    return address;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("the shop's server did not start");
        }
    }
}
