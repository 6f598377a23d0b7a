/*
 * Plain holder for three settable strings: Stato, Icona and bgColor.
 */
namespace SelnoNia
{
	public class Item_StatoCA
	{
     public string Stato { get; set; }
        public string Icona { get; set; }
        public string bgColor { get; set; }

        /// <summary>
        /// Properties start null until assigned.
        /// </summary>
        public Item_StatoCA()
        {
        }
    }
}
