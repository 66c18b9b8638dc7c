/*
 * Subclasses the Xamarin.Forms SearchBar without adding any members or behavior.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RennoTo
{
    public  class MySearchBar: SearchBar
    {
        public MySearchBar()
        {
        }
    }
}
