/*
 * Holds the cart code returned in a cart response.
 */
namespace SelnoNia
{
    public class CarrelloResponse
    {
        public string CodiceCarrello { get; set; }
    }
}
