/*
 * Reversibly turns text into Base64 of its UTF-8 bytes and back, so DecryptStringBase64 exactly
 * undoes EncryptStringBase64 and no key is involved.
 */
namespace AlbeLix.Encryption
{
    using System;
    using System.Text;

    /// <summary>
    /// basic and mostly unsecure encryption for Strings and other stuff
    /// </summary>
    public class BasicEncryption
    {
        /// <summary>
        /// basic encrypts (not secure) the given string with default Base 64 (without password/salt)
        /// </summary>
        /// <param name="s">the string to encrypt</param>
        /// <returns>the encrypted string</returns>
        public static string EncryptStringBase64(string s)
        {
            // Example: "hi" becomes the UTF-8 bytes 0x68 0x69, which encode to "aGk=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// basic decrypts (not secure) the given string with default Base 64 (without password/salt)
        /// </summary>
        /// <param name="s">the string to decrypt</param>
        /// <returns>the decrypted string</returns>
        public static string DecryptStringBase64(string s)
        {
            // Input that is not valid Base64 throws FormatException here, before any text is
            // built.
            var b = Convert.FromBase64String(s);
            return Encoding.UTF8.GetString(b);
        }
    }
}
