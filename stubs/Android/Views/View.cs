// Stand-in for Mono.Android's Android.Views.View (not the real thing): a view keeps its state (id, visibility,
// enabled, background, the size Layout gives it) and raises Click when tapped. No layout pass, no pixels.
using System;
using System.Text;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        /// <summary>Reads android:id and android:background from the layout XML.</summary>
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
            var a = attrs as Sim.XmlAttributes;
            string id = a?.Get("id");
            if (id != null)
            {
                Id = Sim.Phone.Res.Id("id", id.Substring(id.IndexOf('/') + 1), true);
            }
            string background = a?.Get("background");
            if (background != null)
            {
                Background = Sim.Phone.Res.ResolveDrawable(background);
            }
        }

        public event EventHandler Click;

        public Context Context { get; }

        public Resources Resources
        {
            get { return Context.Resources; }
        }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public Drawable Background { get; set; }

        internal ViewGroup ParentGroup { get; set; }

        /// <summary>Visible, and so are all its parents.</summary>
        public bool IsShown
        {
            get { return Visibility == ViewStates.Visible && (ParentGroup == null || ParentGroup.IsShown); }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Gives the view its place in its parent, as a layout pass does; a new size goes to OnSizeChanged.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldw = Width, oldh = Height;
            Width = r - l;
            Height = b - t;
            if (Width != oldw || Height != oldh)
            {
                OnSizeChanged(Width, Height, oldw, oldh);
            }
        }

        public bool IsInEditMode
        {
            get { return false; }
        }

        public void SetBackgroundResource(int resid)
        {
            Background = resid == 0 ? null : Resources.GetDrawable(resid);
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public virtual bool PerformClick()
        {
            if (Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        /// <summary>This view or the first in its subtree with that id.</summary>
        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        public void Invalidate()
        {
        }

        /// <summary>Lets the view draw itself on the canvas (which keeps the calls).</summary>
        public void Draw(Canvas canvas)
        {
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        /// <summary>One line of the screen dump: type, id name, then the state the view holds.</summary>
        internal void Describe(StringBuilder sb)
        {
            sb.Append(GetType().Name);
            string name = Id == NoId ? null : Sim.Phone.Res.Name(Id);
            if (name != null)
            {
                sb.Append(" #").Append(name);
            }
            DescribeState(sb);
            if (!Enabled)
            {
                sb.Append(" disabled");
            }
            if (Background?.Name != null)
            {
                sb.Append(" bg=").Append(Background.Name);
            }
        }

        /// <summary>What the view shows (text, checked, progress, item).</summary>
        internal virtual void DescribeState(StringBuilder sb)
        {
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec)
            {
                return measureSpec & 0x3fffffff;
            }
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
    }
}
