// Stand-in for Mono.Android's Android.Util.Xml (not the real thing): the attributes of an XML element, as a view
// reads them when it is created from XML.
using System.Xml;
using System.Xml.Linq;

namespace Android.Util
{
    public static class Xml
    {
        /// <summary>The attributes of the element the reader is on (or of its first element).</summary>
        public static IAttributeSet AsAttributeSet(XmlReader parser)
        {
            parser.MoveToContent();
            return new Sim.XmlAttributes((XElement)XNode.ReadFrom(parser));
        }
    }
}
