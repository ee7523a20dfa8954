/*
 * Provides bcrypt hashing with a caller-chosen cost and salt, a symmetric Rijndael round trip that
 * stores ciphertext as Base64, a character filter, and XML text escaping. EncryptIt runs its input
 * through StripStrangeCharacters before encrypting, and DecryptIt runs the same filter on its
 * output to drop the zero bytes that zero padding leaves behind. The pair therefore only
 * round-trips text that already passes the filter. XmlEscape and XmlUnescape use a throwaway
 * XmlDocument element to convert between raw text and its escaped form.
 */
namespace AlbeLix.Encryption
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;

    using AlbeLix.Encryption.BCrypt;

    /// <summary>
    /// class to profide simple encryption and bcrypted hashing to strings (e.g. Password)
    /// </summary>
    public static class SimpleCrypter
    {
        /// <summary>
        /// the simple bcrypt hash method with salt
        /// </summary>
        /// <param name="tobehashed">the string to be hashed (can be a password)</param>
        /// <param name="complexity">complexity number (4 = fast, 31 = slow) default: 4</param>
        /// <param name="salt">the salt to use for the hash generation (22 characters in bcrypt base64 - NEVER CHANGE THIS!)</param>
        /// <returns>the complet bcrypted hash to store</returns>
        public static string SimpleBcryptHash(string tobehashed, int complexity = 4, string salt = "SaltPlaceholder0000000")
        {
            // the full bcrypt salt: version, cost and the fixed salt
            var fullSalt = (complexity < 10 ? "$2a$0" : "$2a$") + complexity + "$" + salt;
            // fullSalt pads costs below 10 with a leading zero so the cost is always two digits:
            // complexity 4 gives the prefix "$2a$04$" and complexity 12 gives "$2a$12$", each
            // followed by the salt.
            return BCrypt.BCrypt.HashPassword(tobehashed, fullSalt);
        }

        /// <summary>
        /// use the Rijndael Encryption (ECB, zero padding) with the given key to generate an encrypted Base64 string (e.g. Password)
        /// </summary>
        /// <param name="s">the unencrypted string</param>
        /// <param name="key_str">The encryption key</param>
        /// <param name="iv_str">The initialization vector</param>
        /// <returns>the encrypted string</returns>
        public static string EncryptIt(string s, string key_str, string iv_str)
        {
            // Filtering first keeps NUL and other control characters out of the plaintext, so
            // after decryption the only NULs left are the padding ones that DecryptIt strips.
            s = StripStrangeCharacters(s);
            string result;
            // Zero padding fills the last block with zero bytes and records no pad length, so the
            // decrypted text carries those zeros until they are filtered out.
            var rijndael = new RijndaelManaged
                               {
                                   Mode = CipherMode.ECB, 
                                   Padding =  PaddingMode.Zeros 
                               };
            using (var ms = new System.IO.MemoryStream())
            {
                // The key and IV are the UTF-8 bytes of the strings, and a key that is not 16, 24
                // or 32 bytes long makes CreateEncryptor throw.
                using (var encryptor = rijndael.CreateEncryptor(Encoding.UTF8.GetBytes(key_str), Encoding.UTF8.GetBytes(iv_str)))
                {
                    using (var cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        // The usings dispose from the inside out: closing the writer flushes its
                        // UTF-8 text into the CryptoStream, and closing that stream writes the
                        // final padded block into ms.
                        using (var writer = new System.IO.StreamWriter(cryptoStream))
                        {
                            writer.Write(s);
                        }
                    }
                }

                // ms is read only after the inner usings have closed, because the last block
                // reaches it only then; ToArray still works on a closed MemoryStream.
                result = Convert.ToBase64String(ms.ToArray());
            }

            rijndael.Clear();

            return result;
        }

        /// <summary>
        /// use the Rijndael Decryption (ECB, zero padding) with the given key to decrypt a Base64 string (e.g. Password) to doublecheck login credentials
        /// </summary>
        /// <param name="s">the encrypted string</param>
        /// <param name="key_str">The encryption key</param>
        /// <param name="iv_str">The initialization vector</param>
        /// <returns>the decrypted string</returns>
        public static string DecryptIt(string s, string key_str, string iv_str)
        {
            string result;
            var rijndael = new RijndaelManaged
                               {
                                   Mode = CipherMode.ECB, 
                                   Padding =  PaddingMode.Zeros 
                               };
            // The Base64 text is decoded up front, so malformed input throws FormatException
            // before any decryption starts.
            using (var ms = new System.IO.MemoryStream(Convert.FromBase64String(s)))
            {
                using (var decryptor = rijndael.CreateDecryptor(Encoding.UTF8.GetBytes(key_str), Encoding.UTF8.GetBytes(iv_str)))
                {
                    using (var cryptoStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (var reader = new System.IO.StreamReader(cryptoStream))
                        {
                            // The filler from the final block is decrypted too, so ReadToEnd
                            // returns the text followed by NUL characters.
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }

            rijndael.Clear();
            // Removes those trailing NULs, along with any other character the filter rejects.
            result = StripStrangeCharacters(result);
            return result;
        }

        /// <summary>
        /// this methods removes characters considered strange (e.g. padding zeros left by StreamReader.ReadToEnd())
        /// </summary>
        /// <param name="s">the string to filter</param>
        /// <returns>the filtered string</returns>
        public static string StripStrangeCharacters(string s)
        {
            // Keeps letters, digits, punctuation, separators, whitespace, non-control symbols and
            // surrogate halves, and drops everything else. Example: "a\0\0" becomes "a", while
            // "a\tb" keeps its tab because a tab counts as whitespace.
            var result = new StringBuilder();
            foreach (var ch in s)
            {
                if (char.IsLetterOrDigit(ch) || char.IsPunctuation(ch) || char.IsSeparator(ch) || char.IsWhiteSpace(ch) ||
                     (char.IsSymbol(ch) && !char.IsControl(ch)) || char.IsSurrogate(ch))
                    // The character is not uncommon
                {
                    result.Append(ch);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// escape strings for xml documents conform standards
        /// </summary>
        /// <param name="unescaped">string to be converted</param>
        /// <returns>escaped string</returns>
        public static string XmlEscape(string unescaped)
        {
            // Setting InnerText makes the DOM escape the text, and reading InnerXml returns the
            // escaped form, so "a<b & c" becomes "a&lt;b &amp; c".
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("root");
            node.InnerText = unescaped;
            return node.InnerXml;
        }

        /// <summary>
        /// unescape strings for xml documents conform standards
        /// </summary>
        /// <param name="escaped">string to be converted</param>
        /// <returns>unescaped string</returns>
        public static string XmlUnescape(string escaped)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("root");
            // Malformed markup such as a lone "&" makes this throw XmlException; elements in the
            // input become nodes, and InnerText returns only their text.
            node.InnerXml = escaped;
            return node.InnerText;
        }
    }
}
