using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Linq;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    /// XmlDocument extension method definitions.
    /// </summary>
    public static class XmlDocumentExtensions
    {
        /// <summary>
        /// Converts an <see cref="XDocument"/> to an <see cref="XmlDocument" />.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The created XmlDocument instance.</returns>
        [SuppressMessage("Microsoft.Design", "CA1059", Justification = "OL: The usage of the XDocument type is on purpose.")]
        [SuppressMessage("Microsoft.Design", "CA1011", Justification = "OL: The usage of the XDocument type is on purpose.")]
        public static XmlDocument ToXmlDocument(this XDocument document)
        {
            var xmlDocument = new XmlDocument();
            // A null document throws NullReferenceException here, and the reader is disposed as
            // soon as Load has finished.
            using (var xmlReader = document.CreateReader())
            {
                xmlDocument.Load(xmlReader);
            }

            return xmlDocument;
        }

        /// <summary>
        ///     Converts an <see cref="XmlDocument" /> to an <see cref="XDocument"/>.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The created XDocument instance.</returns>
        [SuppressMessage("Microsoft.Design", "CA1059", Justification = "OL: The usage of the XmlDocument type is on purpose.")]
        public static XDocument ToXDocument(this XmlDocument xmlDocument)
        {
            using (var xmlReader = new XmlNodeReader(xmlDocument))
            {
                // This positions the reader on the root element, skipping declaration, comments
                // and whitespace in front of it.
                xmlReader.MoveToContent();
                // The reader must stay open until Load returns, which is why the return sits
                // inside the using block.
                return XDocument.Load(xmlReader);
            }
        }
    }
}
