// Stand-in for Xamarin.Android's list adapter, so that InAppPayment.cs builds without Android.
using Android.Views;

namespace Android.Widget
{
    public abstract class BaseAdapter<T>
    {
        public abstract T this[int position] { get; }

        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
        }
    }
}
