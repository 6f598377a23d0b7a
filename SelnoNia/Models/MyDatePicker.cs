/*
 * A DatePicker subclass that adds no members and behaves like its base.
 */
using Xamarin.Forms;

namespace SelnoNia.Models
{
    public class MyDatePicker : DatePicker
    {
        public MyDatePicker()
        {
        }
    }
}
