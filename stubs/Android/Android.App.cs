// Stand-in for Xamarin.Android's Activity, so that InAppPayment.cs builds without Android.
namespace Android.App
{
    public class Activity
    {
    }
}
