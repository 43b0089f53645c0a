// Stand-in for Mono.Android's Android.Views.LayoutInflater, Window and InflateException (not the real thing).
using Android.Content;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context mContext;

        private LayoutInflater(Context context)
        {
            mContext = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        /// <summary>Inflates Resources/layout/&lt;name&gt;.xml; with attachToRoot the views go into root and root is returned.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Sim.Inflater.Inflate(mContext, resource);
            // When attachToRoot is false the root is ignored here, while Android still uses it to
            // give the view its layout params.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }

    [System.Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
    }
}
