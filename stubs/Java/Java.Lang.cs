// Stand-in for the Java runtime's exception type (Java.Lang on Xamarin.Android), so that
// InAppPayment.cs builds without Android.
namespace Java.Lang
{
    public class Exception : System.Exception
    {
    }
}
