// The shop's data and state behind the stand-in web service: the catalogue from data.json, and the
// users, carts, cart lines and orders kept in memory for the run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelnoNia.Server
{
    public class Shop
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly JsonSerializerOptions Exact = new JsonSerializerOptions { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly JsonObject data;
        readonly List<User> users;
        readonly Dictionary<string, Cart> carts = new Dictionary<string, Cart>();
        readonly object gate = new object();
        int nextLine = 1, nextOrder = 1;

        public HashSet<string> Uploads { get; } = new HashSet<string>();

        public Shop(JsonObject data)
        {
            this.data = data;
            users = data["Utenti"].Deserialize<List<User>>();
            foreach (var value in data.DescendantsWithKeys())
                if ((value.Key.StartsWith("Immagine") || value.Key.StartsWith("Allegato") || value.Key.StartsWith("Icona")) && value.Value is JsonValue v && v.TryGetValue(out string path) && path != "")
                    Uploads.Add(path);
        }

        /// <summary>The reply to a form posted to name.php; null for an endpoint the shop has not.</summary>
        public string Answer(string name, Func<string, string> field)
        {
            int Int(string key) => int.TryParse(field(key).Trim(), NumberStyles.Integer, Inv, out int n) ? n : 0;
            double Num(string key) => double.TryParse(field(key).Trim(), NumberStyles.Float, Inv, out double d) ? d : 0;
            lock (gate)
            {
                switch (name)
                {
                    case "strutture.php":
                        return Json(List("Strutture"));
                    case "strutture2.php":
                        return Json(List("Strutture", s => (int)s["Item"]["Id_Struttura"] == Int("Id_Struttura")));
                    case "list_sedi.php":
                        return Json(Sedi(Int("Id_Struttura")));
                    case "offerte.php":
                        return Json(ForStore("Offerte", Int("Id_Struttura")));
                    case "volantini.php":
                        return Json(ForStore("Volantini", Int("Id_Struttura")));
                    case "prodotti.php":
                        return Json(ForStore("Prodotti", Int("Id_Struttura")));
                    case "ricette.php":
                        return Json(ForStore("Ricette", Int("Id_Struttura")));
                    case "piatti.php":
                        var day = DateTime.TryParseExact(field("data"), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var date) ? date.DayOfWeek.ToString() : "";
                        return Json(List("Piatti", p => (string)p["Giorno"] == day));
                    case "tipologia_menufisso.php":
                        return Json(data["CategorieMenuFisso"]);
                    case "menufisso.php":
                        return Json(List("MenuFisso", m => (int)m["Categoria"] == Int("categoria") && AtStore(m, Int("Id_Struttura"))));
                    case "tipologia_cantina.php":
                        return Json(data["CategorieCantina"]);
                    case "stato_cantina.php":
                        return Json(Wines(w => (int)w["Tipologia"] == Int("Tipologia")).Select(w => (string)w["Stato"]).Distinct().Select(s => new { Stato = s }));
                    case "regione_cantina.php":
                        var regions = Wines(w => (int)w["Tipologia"] == Int("Tipologia") && (string)w["Stato"] == "Vini Italiani").Select(w => (int)w["Regione"]).ToHashSet();
                        return Json(data["Regioni"].AsArray().Where(r => regions.Contains((int)r["Id_Regione"])));
                    case "lista_cantina.php":
                        return Json(List("Cantina", w => AtStore(w, Int("Id_Struttura")) && (int)w["Item"]["Tipologia"] == Int("Tipologia")
                            && (string)w["Item"]["Stato"] == field("Stato") && (Int("Regione") == 0 || (int)w["Item"]["Regione"] == Int("Regione"))));
                    case "crea_carrello.php":
                        var created = new Cart { Codice = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), Id_Struttura = Int("Id_Struttura"), Creato = DateTime.Now };
                        carts[created.Codice] = created;
                        return Json(new { CodiceCarrello = created.Codice });
                    case "insert_carrello.php":
                        return InsertLine(OpenCart(field("Codice_Carrello")), Int("Tipo_Prodotto"), Int("Id_Prodotto"), field("Prodotto"), Int("Quantita"), Num("Peso"), Num("Costo"));
                    case "list_carrello.php":
                        return Json((Cart(field("Codice_Carrello"))?.Righe ?? new List<Line>()).Select(l => new
                        {
                            l.Id, l.Immagine, l.Tipo_Prodotto, l.Prodotto,
                            Quantita = l.Quantita.ToString(Inv), Costo = l.Costo.ToString("0.00", Inv),
                        }));
                    case "update_qnt_carrello.php":
                        return UpdateQuantity(Int("Id"), Int("Qnt"));
                    case "delete_carrello.php":
                        var owner = carts.Values.FirstOrDefault(c => !c.Ordinato && c.Righe.Any(l => l.Id == Int("Id")));
                        if (owner == null)
                            return "Articolo non trovato nel carrello.";
                        owner.Righe.RemoveAll(l => l.Id == Int("Id"));
                        return "Articolo rimosso dal carrello.";
                    case "controlla_carrello.php":
                        return (OpenCart(field("Codice_Carrello"))?.Righe.Sum(l => l.Quantita) ?? 0).ToString(Inv);
                    case "controlla_carrello_vuoto.php":
                        return (Cart(field("Codice_Carrello"))?.Righe.Count ?? 0).ToString(Inv);
                    case "controlla_carrelli.php":
                        var stale = carts.Values.Where(c => !c.Ordinato && c.Creato < DateTime.Now.AddDays(-1)).Select(c => c.Codice).ToList();
                        stale.ForEach(c => carts.Remove(c));
                        return stale.Count.ToString(Inv);
                    case "get_totale_carrello.php":
                        return (Cart(field("Codice_Carrello"))?.Totale ?? 0).ToString(Inv);
                    case "get_totale_carrellook.php":
                        return (Cart(field("Codice_Carrello"))?.Totale ?? 0) >= (double)data["MinimoConsegna"] ? "OK" : "KO";
                    case "get_acconto_carrello.php":
                        return ((double)data["Acconto"]).ToString(Inv);
                    case "get_consegna_carrello.php":
                        return Json(new { Consegna = (double)data["Consegna"], Msg = (string)data["MsgConsegna"] });
                    case "check_cap.php":
                        bool served = Store(Int("Id_Struttura"))?["CAP"].AsArray().Any(c => (string)c == field("CAP").Trim()) == true;
                        return served ? "{\"CAP\":true}" : "{\"CAP\":false}";
                    case "login_utente.php":
                        return (FindUser(field("Username"), field("Password"))?.Id_Utente ?? 0).ToString(Inv);
                    case "registrazione_utente.php":
                        if (users.Any(u => string.Equals(u.Email, field("Email").Trim(), StringComparison.OrdinalIgnoreCase)))
                            return "-1";
                        var user = new User
                        {
                            Id_Utente = users.Max(u => u.Id_Utente) + 1, Nome = field("Nome"), Cognome = field("Cognome"), Email = field("Email").Trim(),
                            Password = field("Password"), Telefono = field("Telefono"), Pubblicita = Int("Pubblicita"),
                        };
                        users.Add(user);
                        return user.Id_Utente.ToString(Inv);
                    case "get_telefono.php":
                        return User(Int("Id_Utente"))?.Telefono ?? "";
                    case "upd_telefono.php":
                        return Update(Int("Id_Utente"), u => u.Telefono = field("Telefono"));
                    case "get_utente.php":
                        var profile = User(Int("Id_Utente"));
                        if (profile == null)
                            return "Utente non trovato.";
                        return Json(new { profile.Nome, profile.Cognome, profile.Email, profile.Telefono, profile.Password, Saldo_Punti = (int?)Card(profile.Id_Utente)?["Saldo"] ?? 0 });
                    case "aggiorna_utente.php":
                        return Update(Int("Id_Utente"), u =>
                        {
                            u.Nome = field("Nome"); u.Cognome = field("Cognome"); u.Email = field("Email");
                            u.Password = field("Password"); u.Telefono = field("Telefono");
                        });
                    case "update_idutente.php":
                        var tied = Cart(field("Codice_Carrello"));
                        if (tied == null)
                            return "Carrello non trovato.";
                        tied.Id_Utente = Int("Id_Utente");
                        return "OK";
                    case "get_cliente.php":
                        var client = User(Cart(field("Codice_Carrello"))?.Id_Utente ?? 0);
                        return client == null ? "Cliente non trovato." : Json(new { Nome = client.Nome + " " + client.Cognome, client.Telefono });
                    case "update_carrello.php":
                        return Schedule(field("Codice_Carrello"), c =>
                        {
                            c.TipoRC = 1; c.Sede = Int("Sede"); c.Data_Ritiro = field("DataRitiro_Carrello"); c.Ora_Ritiro = field("Ritiro");
                        });
                    case "update_carrello2.php":
                        return Schedule(field("Codice_Carrello"), c =>
                        {
                            c.TipoRC = 2; c.Indirizzo = field("Indirizzo"); c.Data_Ritiro = field("DataRitiro_Carrello"); c.Note = field("Note");
                        });
                    case "update_carrello_pagato.php":
                        return Schedule(field("Codice_Carrello"), c =>
                        {
                            c.Ordinato = true; c.Numero_Ordine = DateTime.Now.Year + "/" + (nextOrder++).ToString("0000", Inv); c.Data = DateTime.Now;
                        });
                    case "list_ordini_cliente.php":
                        return Json(carts.Values.Where(c => c.Ordinato && c.Id_Utente == Int("Id_Cliente")).OrderByDescending(c => c.Data).Select(Order));
                    case "saldo.php":
                        var holder = FindUser(field("user"), field("pass"));
                        var card = holder == null ? null : Card(holder.Id_Utente);
                        if (card == null)
                            return holder == null ? "Nome utente o password errati." : "Nessuna fidelity card per questo utente.";
                        int points = (int)card["Saldo"];
                        return Json(new
                        {
                            holder.Nome, holder.Cognome, Saldo = points, Scadenza = (DateTime)card["Scadenza"], Scheda = (string)card["Scheda"],
                            holder.Telefono, holder.Email, Premi = data["Premi"].AsArray().Where(p => (int)p["Punti"] <= points),
                        });
                    default:
                        return null;
                }
            }
        }

        // ---- catalogue ----

        IEnumerable<JsonNode> List(string list, Func<JsonNode, bool> keep = null) =>
            data[list].AsArray().Where(e => keep == null || keep(e)).Select(e => e["Item"]);

        IEnumerable<JsonNode> ForStore(string list, int store) =>
            List(list, e => (int)e["Id_Struttura"] == 0 || (int)e["Id_Struttura"] == store);

        static bool AtStore(JsonNode entry, int store) => entry["Strutture"].AsArray().Any(s => (int)s == store);

        IEnumerable<JsonNode> Wines(Func<JsonNode, bool> keep) => List("Cantina").Where(keep);

        JsonNode Store(int store) => data["Strutture"].AsArray().FirstOrDefault(s => (int)s["Item"]["Id_Struttura"] == store);

        IEnumerable<object> Sedi(int store)
        {
            var found = Store(store);
            if (found == null)
                return Array.Empty<object>();
            return new object[] { new { Id_Struttura = store, Nome_Struttura = (string)found["Item"]["Nome_Struttura"] } }.Concat(found["Sedi"].AsArray());
        }

        string StoreName(int store) => (string)Store(store)?["Item"]["Nome_Struttura"] ?? "";

        string Image(int type, int product)
        {
            var item = type == 1
                ? List("MenuFisso").FirstOrDefault(m => int.Parse((string)m["Id_MenuFisso"], Inv) == product)?["Immagine_MenuFisso"]
                : List("Cantina").FirstOrDefault(w => (int)w["Id_Cantina"] == product)?["Immagine"];
            return (string)item ?? "";
        }

        // ---- carts and orders ----

        Cart Cart(string code) => code != null && carts.TryGetValue(code.Trim(), out var cart) ? cart : null;

        Cart OpenCart(string code) => Cart(code) is Cart cart && !cart.Ordinato ? cart : null;

        string InsertLine(Cart cart, int type, int product, string name, int quantity, double weight, double cost)
        {
            if (cart == null)
                return "Carrello non trovato.";
            if (quantity < 1)
                return "Quantità non valida.";
            cart.Righe.Add(new Line
            {
                Id = nextLine++, Tipo_Prodotto = type, Id_Prodotto = product, Prodotto = name, Quantita = quantity,
                Peso = type == 1 ? weight : 0, Costo = cost, Immagine = Image(type, product),
            });
            return Json(new { CodiceCarrello = cart.Codice });
        }

        string UpdateQuantity(int id, int quantity)
        {
            var line = carts.Values.Where(c => !c.Ordinato).SelectMany(c => c.Righe).FirstOrDefault(l => l.Id == id);
            if (line == null)
                return "Articolo non trovato nel carrello.";
            if (quantity < 1)
                return "Quantità non valida.";
            line.Costo = line.Costo / line.Quantita * quantity;
            line.Peso = line.Peso / line.Quantita * quantity;
            line.Quantita = quantity;
            return "Quantità aggiornata: " + line.Prodotto + " x " + quantity.ToString(Inv) + ".";
        }

        string Schedule(string code, Action<Cart> set)
        {
            var cart = OpenCart(code);
            if (cart == null)
                return "Carrello non trovato.";
            set(cart);
            return "OK";
        }

        object Order(Cart c)
        {
            var user = User(c.Id_Utente);
            return new
            {
                Testata = new
                {
                    Id_Ordine = int.Parse(c.Numero_Ordine.Split('/')[1], Inv), c.Numero_Ordine, Nome_Struttura = StoreName(c.Id_Struttura),
                    Totale = c.Totale.ToString("0.00", Inv), Data_Ritiro = c.Data_Ritiro ?? c.Data.ToString("yyyy-MM-dd", Inv),
                    Ora_Ritiro = TimeSpan.TryParse(c.Ora_Ritiro, Inv, out var time) ? time.ToString(@"hh\:mm\:ss", Inv) : "00:00:00",
                    user?.Cognome, user?.Nome, user?.Telefono, c.Data, Pagato_Ordine = "0.00", Evaso_Ordine = "0", c.TipoRC,
                },
                Dettaglio = c.Righe.Select(l => new { l.Id, l.Id_Prodotto, l.Prodotto, l.Quantita, l.Peso, l.Costo, l.Immagine }),
            };
        }

        // ---- users ----

        User User(int id) => users.FirstOrDefault(u => u.Id_Utente == id);

        User FindUser(string email, string password) =>
            users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == password);

        JsonNode Card(int user) => data["Schede"].AsArray().FirstOrDefault(s => (int)s["Id_Utente"] == user);

        string Update(int id, Action<User> set)
        {
            var user = User(id);
            if (user == null)
                return "Utente non trovato.";
            set(user);
            return "OK";
        }

        static string Json(object value) => JsonSerializer.Serialize(value, Exact);

        // ---- uploads ----

        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

        public static byte[] Placeholder(string path) => path.EndsWith(".pdf") ? System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n") : BlankPng;

        public static string ContentType(string path) => path.EndsWith(".pdf") ? "application/pdf" : path.EndsWith(".png") ? "image/png" : "image/jpeg";
    }

    public class User
    {
        public int Id_Utente { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Telefono { get; set; }
        public int Pubblicita { get; set; }
    }

    public class Line
    {
        public int Id { get; set; }
        public int Tipo_Prodotto { get; set; }
        public int Id_Prodotto { get; set; }
        public string Prodotto { get; set; }
        public int Quantita { get; set; }
        public double Peso { get; set; }
        public double Costo { get; set; }
        public string Immagine { get; set; }
    }

    public class Cart
    {
        public string Codice { get; set; }
        public int Id_Struttura { get; set; }
        public int Id_Utente { get; set; }
        public DateTime Creato { get; set; }
        public List<Line> Righe { get; } = new List<Line>();
        public bool Ordinato { get; set; }
        public string Numero_Ordine { get; set; }
        public DateTime Data { get; set; }
        public int TipoRC { get; set; }
        public int Sede { get; set; }
        public string Data_Ritiro { get; set; }
        public string Ora_Ritiro { get; set; }
        public string Indirizzo { get; set; }
        public string Note { get; set; }
        public double Totale => Righe.Sum(l => l.Costo);
    }

    static class JsonWalk
    {
        /// <summary>Every property in the tree, with its key.</summary>
        public static IEnumerable<KeyValuePair<string, JsonNode>> DescendantsWithKeys(this JsonNode node)
        {
            if (node is JsonObject obj)
                foreach (var pair in obj)
                {
                    yield return pair;
                    if (pair.Value != null)
                        foreach (var inner in pair.Value.DescendantsWithKeys())
                            yield return inner;
                }
            else if (node is JsonArray array)
                foreach (var item in array)
                    if (item != null)
                        foreach (var inner in item.DescendantsWithKeys())
                            yield return inner;
        }
    }
}
