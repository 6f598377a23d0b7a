/*
 * Handles the page's button tap by posting the User and Pass texts as a form to saldo.php on
 * App.SitoWeb. It parses the JSON reply into an ItemSaldo and rebuilds the st layout with one
 * labelled row per field and one label per Premi entry. The request comes from the
 * DependencyService as an ICustomWebRequest and is created, written and read in that order. Each
 * tap clears st first, and parsing or layout errors end in an alert.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Text;
using SelnoNia.Helpers;
using Newtonsoft.Json;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaldoPunti : ContentPage
    {
        /// <summary>
        /// Holds the reply parsed on the latest tap; it is overwritten on each tap and read only
        /// inside the handler.
        /// </summary>
        ItemSaldo saldo;
        public SaldoPunti()
        {
            // Must run before any tap, since it builds the User, Pass and st elements that the
            // handler reads.
            InitializeComponent();


        }

        void Button_Clicked(object sender, EventArgs e)
        {
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>();

            // The request must be created before its body is written and before the response is
            // read.
            request.Create(App.SitoWeb + "saldo.php", "application/x-www-form-urlencoded", "POST", -1);
            // Each value is percent-escaped and a null Text becomes an empty string, so user "a b"
            // with pass "x&y" gives user=a%20b&pass=x%26y, and a stray & cannot split the fields.
            string postData = "user=" + Uri.EscapeDataString(User.Text ?? "") + "&pass=" + Uri.EscapeDataString(Pass.Text ?? "");
            byte[] bytes = Encoding.UTF8.GetBytes(postData);
            request.WriteToStream(bytes, 0, bytes.Length);
            // Blocks until the reply text arrives; this and the steps above sit outside the try,
            // so the alert below does not cover them.
            request.GetResponse(out string response);

            try
            {
                // A reply that fails to parse, or that yields a null saldo, throws here or in the
                // reads below and ends in the catch.
                saldo = JsonConvert.DeserializeObject<ItemSaldo>(response);

                // Cleared before any row is built, so a second tap replaces the earlier rows; if a
                // later step throws before the adds, st is left empty.
                st.Children.Clear();

                // Each row pairs a bold caption with its value label, side by side.
                StackLayout nominativo = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            // Every label on the page uses this same hex text color.
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = "Nominativo: ",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = saldo.Nome + " " + saldo.Cognome,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                };

                StackLayout scheda = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = "Scheda: ",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = saldo.Scheda,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                };

                StackLayout telefono = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = "Telefono: ",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = saldo.Telefono,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                };

                StackLayout email = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = "Email: ",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = saldo.Email,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                };

                StackLayout scadenza = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = "Scadenza: ",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = saldo.Scadenza.ToString("dd/MM/yyyy"),
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                };

                StackLayout saldoP = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = "Saldo: ",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("1d3b6f"),
                            Text = saldo.Saldo.ToString(),
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                };

                // Rows are added in this fixed order, so they appear top to bottom as Nominativo,
                // Scheda, Telefono, Email, Scadenza and Saldo.
                st.Children.Add(nominativo);
                st.Children.Add(scheda);
                st.Children.Add(telefono);
                st.Children.Add(email);
                st.Children.Add(scadenza);
                st.Children.Add(saldoP);

                Label premi = new Label
                {
                    TextColor = Color.FromHex("1d3b6f"),
                    Text = "Premi disponibili",
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center
                };
                st.Children.Add(premi);

                // Adds one centered label per Premi entry in list order; an empty list leaves just
                // the header, and an exception mid-loop keeps the rows already added.
                foreach (var item in saldo.Premi)
                {
                    Label premio = new Label
                    {
                        TextColor = Color.FromHex("1d3b6f"),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    // For an entry with Nome "X" and Punti 50, the text is "X / 50 punti".
                    premio.Text = item.Nome + " / " + item.Punti.ToString() + " punti";
                    st.Children.Add(premio);
                }
            }
            catch (Exception exc)
            {
                var message = exc.Message;
                // Shows the exception's message; the handler does not wait for the alert to close.
                this.DisplayAlert("Errore", message, "Ok");
            }
        }
    }
}
