/*
 * Runs an OAuth login in the FB_Login web view and keeps the values that come back in the redirect
 * URL. The constructor subscribes to Navigated and points the view at the dialog. When a
 * navigation reaches the login_success page, ExtractURLInfo splits the URL into key=value pairs
 * and stores each known key in a private field, which a read-only property exposes. An access
 * token also triggers a Graph profile request, then a logout navigation, then closing of the modal
 * page.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace SelnoNia
{
    /// <summary>
    /// Target of JsonConvert for the profile response; its property names mirror the fields
    /// requested in ExtractURLInfo.
    /// </summary>
    public class FB_UserData
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string id { get; set; }
    }

	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FacebookLogin : ContentPage
    {
        /// <summary>
        /// Set only by ExtractURLInfo; each stays at its default until its key appears in a
        /// redirect URL.
        /// </summary>
        private string p_access_token;
        private DateTime p_token_expires;
        private string p_granted_scopes;
        private string p_denied_scopes;
        private string p_error;
        private string p_error_reason;
        private string p_error_description;


        public string access_token
        {
            get { return (p_access_token); }
        }

        public DateTime token_expires
        {
            get { return (p_token_expires); }
        }

        public string granted_scopes
        {
            get { return (p_granted_scopes); }
        }
        public string denied_scopes
        {
            get { return (p_denied_scopes); }
        }

        public string error
        {
            get { return (p_error); }
        }

        public string error_reason
        {
            get { return (p_error_reason); }
        }

        public string error_description
        {
            get { return (p_error_description); }
        }

        public FacebookLogin()
        {
            InitializeComponent();

            string ret_url = System.Web.HttpUtility.UrlEncode("https://www.facebook.com/connect/login_success.html");
            string perm = System.Web.HttpUtility.UrlEncode("email");
			FB_Login.Navigated += FB_Login_Navigated;
            // redirect_uri must be the login_success page, because that is the only URL
            // FB_Login_Navigated parses.
            FB_Login.Source = String.Format("https://www.facebook.com/dialog/oauth?client_id={0}&redirect_uri={1}&response_type=token%2Cgranted_scopes&scope={2}&display=popup", "YOUR_FACEBOOK_APP_ID", ret_url,perm);
        }

		void FB_Login_Navigated(object sender, WebNavigatedEventArgs e)
		{
            // Navigated fires for every page the view loads, including the logout page set later,
            // so only the redirect page is parsed.
            if ((e.Url.Contains("/connect/login_success.html")))
            {
                // A URL that contains "error" is parsed from its '?' part; any other URL is parsed
                // from its '#' part.
                if (e.Url.Contains("error"))
                {
                    ExtractURLInfo("?", e.Url);
                }
                else
                {
                    ExtractURLInfo("#", e.Url);
                }
            }
        }

        void ExtractURLInfo(string inpTrimChar, string urlInfo)
        {
            string sanitized_uri = urlInfo.Trim(char.Parse(inpTrimChar));
            string[] arr_split = sanitized_uri.Split(char.Parse("&")); 

            foreach (string item in arr_split)
            {
                string[] p_item = item.Split(char.Parse("="));
                // The first pair still carries the URL prefix, so
                // ".../login_success.html#access_token=abc" gives the key "access_token". Later
                // pairs have no separator, so IndexOf returns -1 and the whole text is kept.
                string key = p_item[0].Substring(p_item[0].IndexOf(inpTrimChar) + 1);
                
                switch (key)
                {
                    case "access_token":
                        // Keys are handled in URL order, so expires_in and the scopes may still be
                        // unset while this token's profile request runs.
                        p_access_token = p_item[1];

                        // A failed profile request is shown instead of leaving this handler.
                        try
                        {
                            using (var client = new HttpClient())
                            {
                                client.BaseAddress = new System.Uri("https://graph.facebook.com");
                                // .Result blocks until the response arrives, and
                                // EnsureSuccessStatusCode turns a failing status into an exception
                                // for the catch.
                                HttpResponseMessage response = client.GetAsync("me?fields=first_name,last_name,name,email&access_token=" + p_access_token).Result;
                                response.EnsureSuccessStatusCode();
                                string responseBody = response.Content.ReadAsStringAsync().Result;
                                string email = JsonConvert.DeserializeObject<FB_UserData>(responseBody).email;

                                // The logout URL does not contain login_success, so
                                // FB_Login_Navigated ignores this navigation.
                                FB_Login.Source = String.Format("https://facebook.com/logout.php?access_token={0}", p_access_token);

                                Navigation.PopModalAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            DisplayAlert("Errore", ex.Message, "Ok");
                        }
                        break;
                    case "expires_in":
                        double dbl_expires_in = 0;
                        // For example, "5183" sets the expiry 5183 seconds from now; an unparsable
                        // value sets it to the current time.
                        if (double.TryParse(p_item[1], out dbl_expires_in))
                        {
                            p_token_expires = DateTime.Now.AddSeconds(dbl_expires_in);
                        }
                        else
                        {
                            p_token_expires = DateTime.Now;
                        }
                        break;
                    case "granted_scopes":
                        // Unlike the token, the scope and error values are URL-decoded before they
                        // are stored.
                        p_granted_scopes = System.Web.HttpUtility.UrlDecode(p_item[1]);
                        break;
                    case "denied_scopes":
                        p_denied_scopes = System.Web.HttpUtility.UrlDecode(p_item[1]);
                        break;
                    case "error":
                        p_error = System.Web.HttpUtility.UrlDecode(p_item[1]);
                        break;
                    case "error_reason":
                        p_error_reason = System.Web.HttpUtility.UrlDecode(p_item[1]);
                        break;
                    case "error_description":
                        p_error_description = System.Web.HttpUtility.UrlDecode(p_item[1]);
                        break;          
                }
            }
        }
    }
}
