/*
 * Holds the user's session data as observable properties: login name, password, user and structure
 * ids, and cart code and item count. The data is stored as JSON in "settings.ini" in the app's
 * file folder through IFileHelper. Load and Reset2Default write backing fields directly through
 * Copy, so neither raises PropertyChanged and bound views are not refreshed.
 */
using SelnoNia.Helpers;
using Newtonsoft.Json;
using System.ComponentModel;
using Xamarin.Forms;

namespace SelnoNia.Models
{
    public class Impostazioni : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _UserName;

        public string UserName
        {
            get { return this._UserName; }
            set { this._UserName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
            }
        }

        private string _Password;

        /// <summary>
        /// Kept in memory only: the password is never written to the settings file.
        /// </summary>
        [JsonIgnore]
        public string Password
        {
            get { return this._Password; }
            set { this._Password = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Password")); }
        }

        private int _Id_Utente;
        public int Id_Utente
        {
            get { return this._Id_Utente; }
            set { this._Id_Utente = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Id_Utente")); }
        }

        private string _CodiceCarrello;
        public string CodiceCarrello
        {
            get { return this._CodiceCarrello; }
            set { this._CodiceCarrello = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CodiceCarrello")); }
        }

        private int _Carrello_Items;
        public int Carrello_Items
        {
            get { return this._Carrello_Items; }
            set { this._Carrello_Items = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Carrello_Items")); }
        }

        private int _Id_Struttura;
        public int Id_Struttura
        {
            get { return this._Id_Struttura; }
            set { this._Id_Struttura = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Id_Struttura")); }
        }



        /// <summary>
        /// Json.NET builds deserialized objects with this constructor, so any key missing from the
        /// file keeps these empty defaults.
        /// </summary>
        public Impostazioni()
        {
            UserName = "";
            Password = "";
            Id_Utente = 0;
            Id_Struttura = 0;
            CodiceCarrello = "";
            Carrello_Items = 0;
        }

        /// <summary>
        /// Writes fields, not properties, so no PropertyChanged events fire.
        /// </summary>
        private void Copy(Impostazioni other)
        {
            this._UserName = other.UserName;
            // After Load this is always the constructor's "" because Password is never serialized,
            // so loading clears any password held in memory.
            this._Password = other.Password;
            this._Id_Utente = other.Id_Utente;
            this._Id_Struttura = other.Id_Struttura;
            this._CodiceCarrello = other.CodiceCarrello;
            this._Carrello_Items = other.Carrello_Items;
        }

        public void Save()
        {

            string filePath = "";

            IFileHelper fishFileHelper = DependencyService.Get<IFileHelper>();
            filePath = fishFileHelper.getPath("settings.ini");

            // Every public property is serialized except Password, which stays out of the file.
            string text = JsonConvert.SerializeObject(this);

            // bAppend false replaces the file's contents. The returned success flag is ignored.
            fishFileHelper.SaveFile(filePath, text, false);
        }

        public void Load()
        {
            string filePath = "";
            IFileHelper fishFileHelper = DependencyService.Get<IFileHelper>();
            filePath = fishFileHelper.getPath("settings.ini");
            
            string text = "";
            // A missing or unreadable file, or an empty one, leaves every current value unchanged.
            if (fishFileHelper.LoadFile(filePath, out text))
            {
                if (text != "")
                {
                    Impostazioni imp = JsonConvert.DeserializeObject<Impostazioni>(text);
                    Copy(imp);
                }
            }

            
        }

        /// <summary>
        /// Resets every field to its default and then overwrites the file, so the stored user and
        /// cart are cleared as well.
        /// </summary>
        public void Reset2Default()
        {
            Impostazioni def = new Impostazioni();

            Copy(def);

            Save();
        }


    }
}
