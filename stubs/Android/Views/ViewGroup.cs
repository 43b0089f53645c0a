// Stand-in for Mono.Android's Android.Views.ViewGroup (not the real thing): a view holding child views.
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public class ViewGroup : View
    {
        private readonly List<View> mChildren = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ChildCount
        {
            get { return mChildren.Count; }
        }

        public View GetChildAt(int index)
        {
            return mChildren[index];
        }

        public void AddView(View child)
        {
            // This accepts a child that already has a parent; Android throws IllegalStateException
            // in that case.
            mChildren.Add(child);
            child.ParentGroup = this;
        }

        public void RemoveAllViews()
        {
            mChildren.ForEach(c => c.ParentGroup = null);
            mChildren.Clear();
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (View child in mChildren)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
