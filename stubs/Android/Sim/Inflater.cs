// Stand-in for Android's layout inflater (not the real thing): builds views from Resources/layout/<name>.xml.
// Element name = view class: Android short names (Android.Widget / Android.Views), Java names of bound
// libraries (android.support.percent.X -> Android.Support.Percent.X) or the app's own .NET class names.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Sim
{
    internal static class Inflater
    {
        public static View Inflate(Context context, int layoutId)
        {
            return Create(context, XDocument.Load(Phone.Res.LayoutFile(layoutId)).Root);
        }

        private static View Create(Context context, XElement element)
        {
            var attrs = new XmlAttributes(element);
            // Only include is treated as a special tag here; a merge element, which Android's
            // inflater accepts, is looked up as a view class below and fails with no such view
            // class.
            if (element.Name.LocalName == "include")
            {
                // An include without a layout attribute fails here with a NullReferenceException,
                // where Android throws an InflateException.
                string layout = attrs.Get("layout");
                View included = Inflate(context, Phone.Res.Id("layout", layout.Substring(layout.IndexOf('/') + 1), false));
                string id = attrs.Get("id");
                if (id != null)
                {
                    included.Id = Phone.Res.Id("id", id.Substring(id.IndexOf('/') + 1), true);
                }
                return included;
            }
            Type type = ViewType(element.Name.LocalName);
            View view;
            try
            {
                view = (View)Activator.CreateInstance(type, context, (IAttributeSet)attrs);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Error inflating class " + element.Name.LocalName + ": " + e.InnerException.Message);
            }
            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(context, child));
            }
            return view;
        }

        private static Type ViewType(string name)
        {
            Assembly stub = typeof(View).Assembly;
            Type type = name.Contains('.')
                ? Phone.AppAssembly.GetType(name) ?? stub.GetType(string.Join(".", name.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1))))
                : stub.GetType("Android.Widget." + name) ?? stub.GetType("Android.Views." + name);
            return type ?? throw new InflateException("Error inflating class " + name + ": no such view class");
        }
    }

    /// <summary>The attributes of one layout XML element, by local name (android:text -> "text").</summary>
    internal sealed class XmlAttributes : IAttributeSet
    {
        private readonly XElement mElement;

        public XmlAttributes(XElement element)
        {
            mElement = element;
        }

        public string Get(string localName)
        {
            return mElement.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value;
        }
    }
}
