using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    /// Helper methods for one-way encryption of passwords etc. (Hash-Functions)
    /// </summary>
    public static class EncryptionHelper
    {
        /// <summary>
        /// Generates Hashstring from a clear text string with SHA256-Algorytm
        /// </summary>
        /// <param name="clearTextString">clear text string</param>
        /// <returns>Hashstring with SHA256 encryption</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "OL: The parameter name should provide a hint to the user.")]
        public static string GetHashedString(string clearTextString)
        {
            // SHA384, SHA512 other possible algorithm
            string hashString = null;
            // UTF-16 bytes, two per character. The same text hashed as UTF-8 gives a different
            // result, so stored hashes match only while this encoding stays. A null input throws
            // ArgumentNullException here.
            byte[] clearTextStringBuffer = Encoding.Unicode.GetBytes(clearTextString);
            using (SHA256Managed hashProvider = new SHA256Managed())
            {
                byte[] hashStringBuffer = hashProvider.ComputeHash(clearTextStringBuffer);
                // SHA-256 gives 32 bytes, which encode to 44 Base64 characters ending in one '='.
                hashString = Convert.ToBase64String(hashStringBuffer);
            }

            return hashString;
        }

        /// <summary>
        /// Converts a string to a secure string.
        /// </summary>
        /// <param name="input">
        /// The non-secure string.
        /// </param>
        /// <returns>
        /// A secure string.
        /// </returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "OL: The secure string is returned. Dispose is not feasable.")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OL: These calls are safe and required to deal with secure strings.")]
        public static SecureString ToSecureString(string input)
        {
            // An empty string is allowed and yields an empty read-only SecureString.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            SecureString secureString = new SecureString();
            foreach (char c in input)
            {
                secureString.AppendChar(c);
            }

            // Further appends throw after this. The caller owns the returned instance and has to
            // dispose it.
            secureString.MakeReadOnly();

            return secureString;
        }

        /// <summary>
        /// Convert a secure string to a non-secure string.
        /// </summary>
        /// <param name="input">
        /// The secure string.
        /// </param>
        /// <returns>
        /// A non-secured string.
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "OL: These calls are safe and required to deal with secure strings.")]
        public static string ToInsecureString(SecureString input)
        {
            string returnValue;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // Runs even if the conversion throws, zeroing the unmanaged copy before freeing
                // it. The returned managed string still holds the text in plain form.
                Marshal.ZeroFreeBSTR(ptr);
            }

            return returnValue;
        }
    }
}
