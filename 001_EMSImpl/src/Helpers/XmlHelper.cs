/*
 * Extracts block identifiers from a block-list XML document, returning the text of every Latest
 * element directly under the BlockList root, in document order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace EMS.Impl.Helpers
{
    public class XmlHelper
    {
        public static string[] ReadBlockIDList(XmlDocument xmlDocument)
        {
            var list = new List<string>();

            XPathNavigator nav = xmlDocument.CreateNavigator();
            // Elements with other names or at other depths are ignored; a document with no match
            // yields an empty array.
            XPathNodeIterator it = nav.Select("/BlockList/Latest");
            while (it.MoveNext())
            {
                list.Add(it.Current.Value);
            }

            return list.ToArray();
        }
    }
}
