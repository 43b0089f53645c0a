// Stand-in for Mono.Android's Android.Widget text views and buttons (not the real thing): they hold their text,
// typeface and checked state; radio buttons in a RadioGroup check one at a time.
using System;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        /// <summary>Reads android:text ("@string/x" or plain text).</summary>
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Text = Sim.Phone.Res.ResolveText((attrs as Sim.XmlAttributes)?.Get("text")) ?? "";
        }

        /// <summary>
        /// Null is kept as null here, while Android's setText stores an empty text for null.
        /// </summary>
        public string Text { get; set; } = "";

        public Typeface Typeface { get; set; }

        internal override void DescribeState(StringBuilder sb)
        {
            base.DescribeState(sb);
            sb.Append(" \"").Append(Text).Append('"');
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool mChecked;

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual bool Checked
        {
            get { return mChecked; }
            // A change raises no event here, while Android's CompoundButton calls its
            // checked-change listener whenever the state changes.
            set { mChecked = value; }
        }

        internal virtual void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>A tap toggles the button, then raises Click.</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal override void DescribeState(StringBuilder sb)
        {
            base.DescribeState(sb);
            sb.Append(Checked ? " checked" : " unchecked");
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Checking it unchecks the other radio buttons of its RadioGroup.</summary>
        public override bool Checked
        {
            get { return base.Checked; }
            set
            {
                bool changed = base.Checked != value;
                base.Checked = value;
                if (changed && value)
                {
                    (ParentGroup as RadioGroup)?.OnChildChecked(this);
                }
            }
        }

        internal override void Toggle()
        {
            if (!Checked)
            {
                Checked = true;
            }
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal void OnChildChecked(RadioButton checkedButton)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton other && other != checkedButton && other.Checked)
                {
                    other.Checked = false;
                }
            }
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(checkedButton.Id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }
    }
}
