using System.Xml;

namespace Rentador.Vpms
{
    /// <summary>
    /// Both helpers return the first node of the SelectNodes result, or null when nothing matches,
    /// reading only that first item.
    /// </summary>
    internal static class XmlNodeExtension
    {
        /// <summary>
        /// Returns the first node that matches the XPath expression.
        /// </summary>
        /// <param name="node">XML node.</param>
        /// <param name="xpath">XPath expression.</param>
        /// <returns>Selected XML node.</returns>
        internal static XmlNode SelectSingleNodeFast(XmlNode node, string xpath)
        {
            XmlNode retval = null;
            XmlNodeList nodes = node.SelectNodes(xpath);
            if (nodes != null)
            {
                System.Collections.IEnumerator enumerator = nodes.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    retval = (XmlNode)enumerator.Current;
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the first node that matches the XPath expression.
        /// </summary>
        /// <param name="node">XML node.</param>
        /// <param name="xpath">XPath expression.</param>
        /// <param name="nsmgr">XML name space manager.</param>
        /// <returns>Selected XML node.</returns>
        internal static XmlNode SelectSingleNodeFast(XmlNode node, string xpath, XmlNamespaceManager nsmgr)
        {
            XmlNode retval = null;
            // Every prefix in xpath must be defined in nsmgr; an unknown prefix makes SelectNodes
            // throw.
            XmlNodeList nodes = node.SelectNodes(xpath, nsmgr);
            if (nodes != null)
            {
                System.Collections.IEnumerator enumerator = nodes.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    retval = (XmlNode)enumerator.Current;
                }
            }
            return retval;
        }
    }
}
