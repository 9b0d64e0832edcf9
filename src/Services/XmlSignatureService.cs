using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml.Linq;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Utility;

namespace Ralsatra.ApplicationFramework.Foundation.Services
{
    /// <summary>
    /// Signs XML documents with an enveloping XML signature and checks and strips such signatures.
    /// </summary>
    public class XmlSignatureService : IXmlSignatureService
    {
        /// <summary>
        /// The attribute of the signed root that the signature's reference points at.
        /// </summary>
        private const string IdAttributeName = "ID";

        /// <summary>
        /// Signs a copy of the document whose root carries the reference id.
        /// </summary>
        /// <param name="xmlDocument">The document to sign; it is not changed.</param>
        /// <param name="key">The signing key.</param>
        /// <returns>The signed document, with the Signature element as its root.</returns>
        public XDocument SignXmlDocument(XDocument xmlDocument, RSA key)
        {
            var document = new XDocument(xmlDocument);
            document.Root?.SetAttributeValue(IdAttributeName, XmlDsig.ReferenceId);
            return XmlDsig.SignDocument(document, key);
        }

        /// <summary>
        /// Signs the document in the file and writes the signed document back without reformatting.
        /// </summary>
        /// <param name="filePath">The file.</param>
        /// <param name="key">The signing key.</param>
        public void SignXmlDocument(string filePath, RSA key)
        {
            this.SignXmlDocument(XDocument.Load(filePath, LoadOptions.PreserveWhitespace), key).Save(filePath, SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Checks the signature of a signed document against the key.
        /// </summary>
        /// <param name="xmlDocument">The signed document.</param>
        /// <param name="key">The key the document should be signed with.</param>
        /// <returns>true when the document is unchanged and signed with the key.</returns>
        public bool IsSignatureValid(XDocument xmlDocument, RSA key)
        {
            return XmlDsig.VerifySignature(RootOf(xmlDocument), key);
        }

        /// <summary>
        /// Checks the signature of the signed document in the file against the key.
        /// </summary>
        /// <param name="filePath">The file.</param>
        /// <param name="key">The key the document should be signed with.</param>
        /// <returns>true when the document is unchanged and signed with the key.</returns>
        public bool IsSignatureValid(string filePath, RSA key)
        {
            return this.IsSignatureValid(XDocument.Load(filePath, LoadOptions.PreserveWhitespace), key);
        }

        /// <summary>
        /// Takes the original document back out of the signature's Object element.
        /// </summary>
        /// <param name="xmlDocument">The signed document.</param>
        /// <returns>The original document, without the added reference id and namespace reset.</returns>
        public XDocument StripSignature(XDocument xmlDocument)
        {
            XNamespace signatureNamespace = SignedXml.XmlDsigNamespaceUrl;
            var original = new XElement(RootOf(xmlDocument).Element(signatureNamespace + "Object").Elements().First(element => (string)element.Attribute(IdAttributeName) == XmlDsig.ReferenceId));
            original.Attribute(IdAttributeName)?.Remove();
            // Inside the signature the root resets the default namespace; the original has no such
            // declaration.
            original.Attributes().Where(attribute => attribute.IsNamespaceDeclaration && attribute.Value.Length == 0).Remove();
            return new XDocument(original);
        }

        /// <summary>
        /// Checks the signature and takes the original document back out of it.
        /// </summary>
        /// <param name="xmlDocument">The signed document.</param>
        /// <param name="key">The key the document should be signed with.</param>
        /// <param name="xmlDocumentWithoutSignature">The original document.</param>
        /// <returns>true when the document is unchanged and signed with the key.</returns>
        public bool ValidateAndStripSignature(XDocument xmlDocument, RSA key, out XDocument xmlDocumentWithoutSignature)
        {
            xmlDocumentWithoutSignature = this.StripSignature(xmlDocument);
            return this.IsSignatureValid(xmlDocument, key);
        }

        private static XElement RootOf(XDocument xmlDocument)
        {
            if (xmlDocument.Root == null)
            {
                throw new InvalidOperationException(TechnicalMessages.XmlSignatureService_InvalidXmlDocumentNoRootElementFound);
            }

            return xmlDocument.Root;
        }
    }
}
