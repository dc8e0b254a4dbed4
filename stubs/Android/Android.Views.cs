// Stand-in for Xamarin.Android's views, so that InAppPayment.cs builds without Android.
namespace Android.Views
{
    public class View
    {
    }

    public class ViewGroup : View
    {
    }
}
