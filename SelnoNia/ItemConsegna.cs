/*
 * Plain data holder pairing a double value with a string message, with no logic.
 */
namespace SelnoNia
{
    public class ItemConsegna
    {
        public double Consegna { get; set; }
        public string Msg { get; set; }
    }
}
