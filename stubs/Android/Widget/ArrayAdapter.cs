// Stand-in for Mono.Android's Android.Widget.ArrayAdapter (not the real thing): the items a list shows, by their text.
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
    public interface IListAdapter
    {
        int Count { get; }
    }

    public class ArrayAdapter : Java.Lang.Object, IListAdapter
    {
        private protected readonly List<object> mItems = new List<object>();

        public int Count
        {
            get { lock (mItems) { return mItems.Count; } }
        }

        internal string ItemText(int position)
        {
            lock (mItems)
            {
                return mItems[position].ToString();
            }
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        /// <summary>
        /// Both arguments are ignored, and Add and Clear notify no observers; Android's adapter
        /// calls notifyDataSetChanged by default.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId)
        {
        }

        public void Add(T item)
        {
            lock (mItems)
            {
                mItems.Add(item);
            }
        }

        public void Clear()
        {
            lock (mItems)
            {
                mItems.Clear();
            }
        }
    }
}
