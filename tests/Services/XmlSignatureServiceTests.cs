/*
 * Exercises the XML signature service end to end with a 1024-bit RSA key: signing a small order,
 * checking it with the right key and with a different key, detecting a changed value, stripping
 * the signature back to the original payload, signing a file in place, and refusing a document
 * with no root. Whitespace is preserved on every parse because the stripped results are compared
 * to the original node by node with XNode.DeepEquals, where a lost text node would make them
 * unequal. xUnit creates a new instance for each test and calls Dispose afterwards, which releases
 * the key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml.Linq;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Services;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Services
{
    public class XmlSignatureServiceTests : IDisposable
    {
        private readonly IXmlSignatureService service = new XmlSignatureService();
        private readonly RSA key = new RSACryptoServiceProvider(1024);
        /// <summary>
        /// The newline and two spaces between the items form a whitespace text node that
        /// PreserveWhitespace keeps, so the strip comparisons also show that signing and stripping
        /// leave that node in place.
        /// </summary>
        private readonly XDocument order = XDocument.Parse("<order number=\"17\"><item sku=\"A-1\">2</item>\n  <item sku=\"B-2\">5</item></order>", LoadOptions.PreserveWhitespace);

        public void Dispose()
        {
            this.key.Dispose();
        }

        [Fact]
        public void ASignedOrderIsValidUntilItChangesAndStripsBackToTheOriginal()
        {
            XDocument signed = this.service.SignXmlDocument(this.order, this.key);

            Assert.True(this.service.IsSignatureValid(signed, this.key));
            XDocument stripped;
            Assert.True(this.service.ValidateAndStripSignature(signed, this.key, out stripped));
            Assert.True(XNode.DeepEquals(this.order, stripped), stripped.ToString());
            // Signing must leave the caller's document as it was, with no ID attribute added to
            // its root.
            Assert.Null(this.order.Root.Attribute("ID"));

            using (var otherKey = new RSACryptoServiceProvider(1024))
            {
                Assert.False(this.service.IsSignatureValid(signed, otherKey));
            }

            // Serializing without formatting and reparsing with whitespace preserved means the
            // only difference from the signed document is the second item's quantity changing from
            // 5 to 6.
            XDocument tampered = XDocument.Parse(signed.ToString(SaveOptions.DisableFormatting).Replace(">5<", ">6<"), LoadOptions.PreserveWhitespace);
            Assert.False(this.service.IsSignatureValid(tampered, this.key));
        }

        [Fact]
        public void StrippingHandsBackTheSignedPayloadNotAnElementInsertedBeforeIt()
        {
            XDocument signed = this.service.SignXmlDocument(this.order, this.key);
            // Adds a look-alike order element as the first child of the signature's Object
            // element, ahead of the signed payload; stripping must still return the payload equal
            // to this.order, not this decoy.
            signed.Root.Element(XName.Get("Object", SignedXml.XmlDsigNamespaceUrl)).AddFirst(new XElement("order", new XAttribute("number", "17"), new XElement("item", "0")));

            XDocument stripped;
            // The returned flag is not asserted here; only the stripped output is checked.
            this.service.ValidateAndStripSignature(signed, this.key, out stripped);

            Assert.True(XNode.DeepEquals(this.order, stripped), stripped.ToString());
        }

        [Fact]
        public void AFileIsSignedInPlaceAndChecked()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Saved without formatting so that loading the file back with whitespace preserved
                // gives the same nodes as this.order.
                this.order.Save(path, SaveOptions.DisableFormatting);

                this.service.SignXmlDocument(path, this.key);

                Assert.True(this.service.IsSignatureValid(path, this.key));
                // Only the roots are compared, so nodes outside the root, such as the declaration
                // written by Save, do not enter the comparison.
                Assert.True(XNode.DeepEquals(this.order.Root, this.service.StripSignature(XDocument.Load(path, LoadOptions.PreserveWhitespace)).Root));
                // Edits the signed file as text, changing the first item's sku, so validation of
                // the file must now fail.
                File.WriteAllText(path, File.ReadAllText(path).Replace("A-1", "A-9"));
                Assert.False(this.service.IsSignatureValid(path, this.key));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ADocumentWithoutARootIsRefused()
        {
            var empty = new XDocument();
            XDocument stripped;

            // A new XDocument has a null Root. Signing reports this as an ArgumentException naming
            // originalDocument, whose message only starts with the resource text because
            // ArgumentException appends the parameter name; validation instead throws
            // InvalidOperationException with exactly that text.
            var sign = Assert.Throws<ArgumentException>(() => this.service.SignXmlDocument(empty, this.key));
            Assert.StartsWith(TechnicalMessages.XmlSignatureService_InvalidXmlDocumentNoRootElementFound, sign.Message);
            Assert.Equal("originalDocument", sign.ParamName);
            Assert.Equal(TechnicalMessages.XmlSignatureService_InvalidXmlDocumentNoRootElementFound, Assert.Throws<InvalidOperationException>(() => this.service.IsSignatureValid(empty, this.key)).Message);
            Assert.Throws<InvalidOperationException>(() => this.service.ValidateAndStripSignature(empty, this.key, out stripped));
        }
    }
}
