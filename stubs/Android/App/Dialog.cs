// Stand-in for Mono.Android's Android.App.Dialog, AlertDialog and ProgressDialog (not the real thing): a dialog
// keeps its title, message, list items, buttons and content view and is on the screen dump while showing; tapping a
// button or item calls its handler, then the dialog is dismissed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        internal string Title { get; private set; }

        internal bool Cancelable { get; private set; } = true;

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetTitle(int titleId)
        {
            Title = Context.Resources.GetString(titleId);
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        /// <summary>
        /// The request is ignored in this stub, unlike Android, where a dialog set this way is
        /// cancelled by a touch outside its window.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void Show()
        {
            IsShowing = true;
            Sim.Phone.ShowDialog(this);
        }

        public void Dismiss()
        {
            IsShowing = false;
            Sim.Phone.HideDialog(this);
        }

        /// <summary>
        /// Only dismisses here; Android's cancel also notifies the dialog's cancel listener before
        /// dismissing it.
        /// </summary>
        public void Cancel()
        {
            Dismiss();
        }

        /// <summary>The dialog's part of the screen dump.</summary>
        internal virtual void Describe(StringBuilder sb)
        {
            sb.Append("dialog \"").Append(Title).Append('"').AppendLine();
        }

        /// <summary>Taps the button or list item with that text; false when the dialog has none.</summary>
        internal virtual bool Tap(string text)
        {
            return false;
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> mButtons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>(Comparer<int>.Create((a, b) => b.CompareTo(a)));

        protected AlertDialog(Context context) : base(context)
        {
        }

        internal string Message { get; private set; }

        private ArrayAdapter mAdapter;
        private EventHandler<DialogClickEventArgs> mItemHandler;

        public void SetMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The icon is dropped in this stub, so the screen dump never shows one; Android shows it
        /// beside the title.
        /// </summary>
        public void SetIcon(int iconId)
        {
        }

        /// <summary>The positive button.</summary>
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            mButtons[-1] = (text, handler);
        }

        /// <summary>The negative button.</summary>
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
        {
            mButtons[-2] = (text, handler);
        }

        internal override void Describe(StringBuilder sb)
        {
            base.Describe(sb);
            if (Message != null)
            {
                sb.Append("  message \"").Append(Message).Append('"').AppendLine();
            }
            for (int i = 0; i < (mAdapter?.Count ?? 0); i++)
            {
                sb.Append("  item \"").Append(mAdapter.ItemText(i)).Append('"').AppendLine();
            }
            foreach (var button in mButtons.Values)
            {
                sb.Append("  button \"").Append(button.Text).Append('"').AppendLine();
            }
        }

        internal override bool Tap(string text)
        {
            for (int i = 0; i < (mAdapter?.Count ?? 0); i++)
            {
                if (mAdapter.ItemText(i) == text)
                {
                    mItemHandler?.Invoke(this, new DialogClickEventArgs(i));
                    Dismiss();
                    return true;
                }
            }
            foreach (var pair in mButtons.Where(b => b.Value.Text == text))
            {
                pair.Value.Handler?.Invoke(this, new DialogClickEventArgs(pair.Key));
                Dismiss();
                return true;
            }
            return false;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog mDialog;

            public Builder(Context context)
            {
                mDialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                mDialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                mDialog.SetMessage(message);
                return this;
            }

            public Builder SetIcon(int iconId)
            {
                mDialog.SetIcon(iconId);
                return this;
            }

            /// <summary>A list of the adapter's items; tapping one calls the handler with its index.</summary>
            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
            {
                // Any adapter that is not an ArrayAdapter throws InvalidCastException in this
                // stub, whereas Android accepts any list adapter.
                mDialog.mAdapter = (ArrayAdapter)adapter;
                mDialog.mItemHandler = handler;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                mDialog.SetCancelable(cancelable);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                mDialog.SetButton(text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                mDialog.SetButton2(text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                // Every call returns the same dialog instance in this stub, unlike Android, where
                // each Create builds a new dialog from the builder's settings.
                return mDialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        internal override void Describe(StringBuilder sb)
        {
            base.Describe(sb);
            sb.Append("  (in progress)").AppendLine();
        }
    }
}
