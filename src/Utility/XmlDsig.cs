namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Xml;
    using System.Xml.Linq;

    using Ralsatra.ApplicationFramework.Foundation.Resources;

    /// <summary>
    /// Class which provides functionality for signing and checking signed XML documents.
    /// </summary>
    internal static class XmlDsig
    {
        /// <summary>
        /// The XML dsig reference.
        /// </summary>
        public const string ReferenceId = "payload";

        /// <summary>
        /// Create an XML dsig signature using the specified key for the given document.
        /// </summary>
        /// <param name="originalDocument">The document to sign.</param>
        /// <param name="key">The key to use to sign the document. The key parameters will be used to provide information about the signer</param>
        /// <returns>The signed document.</returns>
        public static XDocument SignDocument(XDocument originalDocument, RSA key)
        {
            // Checked up front so the caller sees an ArgumentException naming the parameter, not a
            // failure deep in signing.
            if (originalDocument.Root == null)
            {
                throw new ArgumentException(TechnicalMessages.XmlSignatureService_InvalidXmlDocumentNoRootElementFound, nameof(originalDocument));
            }

            var signature = GetSignature(originalDocument, key);
            // The output is an enveloping signature: its root is the Signature element, which
            // carries the original root inside an Object element.
            var signedDoc = GetSignedDocument(signature);

            // Check for possible errors while signing the document.
            VerifySignature(signedDoc, key);

            return signedDoc;
        }

        /// <summary>
        /// Check if a signed XML document is signed with the correct key.
        /// </summary>
        /// <param name="signedDocument">The document containing the signature.</param>
        /// <param name="key">The key to check the signature against. This key can be a public key or the key containing the signer's public key.</param>
        /// <returns>True if signature is valid, otherwise false.</returns>
        public static bool VerifySignature(XNode signedDocument, RSA key)
        {
            // Whitespace must be kept and the text left unformatted, or the canonical bytes, and
            // with them the digests, would differ from those signed.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(signedDocument.ToString(SaveOptions.DisableFormatting));

            if (document.DocumentElement == null)
            {
                throw new InvalidOperationException(TechnicalMessages.XmlSignatureService_InvalidXmlDocumentNoRootElementFound);
            }

            SignedXml signedXml = new SignedXml(document);
            // Expects the root to be the Signature element, as produced by SignDocument.
            signedXml.LoadXml(document.DocumentElement);

            // Checks against the given key, not the key carried in KeyInfo, and returns false on
            // mismatch.
            return signedXml.CheckSignature(key);
        }

        /// <summary>
        /// Returns a signature for the given document with the given private key.
        /// </summary>
        /// <param name="originalDocument">The document to sign.</param>
        /// <param name="key">The key to use for signing.</param>
        /// <returns>The created signature for the given document.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown when the document has no root element.</exception>
        private static SignedXml GetSignature(XNode originalDocument, RSA key)
        {
            XmlDocument document = GetXmlDocument(originalDocument);

            if (document.DocumentElement == null)
            {
                throw new InvalidOperationException(TechnicalMessages.XmlSignatureService_InvalidXmlDocumentNoRootElementFound);
            }

            SignedXml signedXml = new SignedXml(document);
            // The original root element becomes the content of the data object; mime type and
            // encoding are left empty.
            var data = new DataObject("#" + document.DocumentElement.GetAttribute("ID"), string.Empty, string.Empty, document.DocumentElement);

            signedXml.AddReference(GetSignatureReference());
            signedXml.AddObject(data);

            signedXml.SigningKey = key;

            var keyInfo = new KeyInfo();
            // KeyInfo embeds the RSA key value so a receiver can find out which key signed.
            keyInfo.AddClause(new RSAKeyValue(key));
            signedXml.KeyInfo = keyInfo;

            // Exclusive canonicalization keeps the SignedInfo digest free of namespace
            // declarations inherited from outside.
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            // Must come last: key, reference, object and canonicalization method all go into the
            // signature value.
            signedXml.ComputeSignature();

            return signedXml;
        }

        /// <summary>
        /// Creates the XmlDocument from the XContainer (currently only XDocument is supported in this library)
        /// </summary>
        /// <param name="originalDocument">The original document.</param>
        /// <returns>the generated Xml Document.</returns>
        private static XmlDocument GetXmlDocument(XNode originalDocument)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            // DisableFormatting keeps the serialized text free of added indentation.
            document.LoadXml(originalDocument.ToString(SaveOptions.DisableFormatting));
            return document;
        }

        /// <summary>
        /// Returns a signature reference which will reference the default element.
        /// </summary>
        /// <returns>The created signature data.</returns>
        private static Reference GetSignatureReference()
        {
            // Calculate the hash with 'whitespaces preserved'
            Reference reference = new Reference("#" + ReferenceId);
            reference.AddTransform(new XmlDsigExcC14NTransform());

            return reference;
        }

        /// <summary>
        /// Invokes the GetXml() method of signedXml and then parses the resulting element into an XDocument
        /// This method is used to ensure that the Signture is not changed when written to a file.
        /// </summary>
        /// <param name="signedXml">The signed XML.</param>
        /// <returns>the signed document</returns>
        private static XDocument GetSignedDocument(SignedXml signedXml)
        {
            var outerXml = signedXml.GetXml().OuterXml;

            // Whitespace is preserved so the text stays as digested; reformatting the result when
            // saving would break verification.
            var parsedDoc = XDocument.Parse(outerXml, LoadOptions.PreserveWhitespace);

            return parsedDoc;
        }
    }
}
