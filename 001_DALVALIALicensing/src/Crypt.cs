/*
 * Encrypts and decrypts strings with AES using a key derived by PBKDF2 from a fixed password and a
 * caller-supplied salt, and also offers SHA-512 hex hashing and random string generation.
 * Encryption turns UTF-8 text into Base64 ciphertext, and decryption reverses it. Both write their
 * result back through the ref parameter and replace it with an empty string on any exception.
 * Instances only store a salt and forward to the static methods, so the same salt must be used in
 * both directions.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace DALVALIA.Licensing
{
    /// <summary>
    /// Small Crypt Helper Class
    /// </summary>
    public class Crypt
    {
        /// <summary>
        /// These bytes are decoded back to a string and used as the PBKDF2 password in both
        /// directions; changing them makes earlier ciphertext undecryptable.
        /// </summary>
        private static readonly byte[] IVa = Encoding.UTF8.GetBytes("<ENCRYPTION-KEY>");

        /// <summary>
        /// Static Encryption
        /// </summary>
        /// <param name="text"></param>
        /// <param name="salt"></param>
        public static void EnCrypt(ref string text, string salt)
        {
            try
            {
                using (AesManaged AesManaged = new AesManaged())
                {
                    // The two-argument constructor uses its default iteration count, so the same
                    // password and salt always give the same key; a salt shorter than 8 bytes
                    // makes it throw, which the catch turns into an empty result.
                    Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes(salt));
                    // Sixteen bytes select AES-128.
                    AesManaged.Key = rfc2898DeriveBytes.GetBytes(16);
                    // The IV is the same 16 bytes as the key, so decryption only needs the salt to
                    // rebuild both.
                    AesManaged.IV = AesManaged.Key;
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, AesManaged.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(text);
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            // Writes the padded final block into memoryStream before the
                            // ciphertext is read.
                            cryptoStream.FlushFinalBlock();
                        }
                        // MemoryStream.ToArray still works after the disposed CryptoStream has
                        // closed the underlying stream.
                        string str = Convert.ToBase64String(memoryStream.ToArray());
                        text = str;
                    }
                }
            }
            catch { text = string.Empty; }

        }

        /// <summary>
        /// Static Decryption
        /// </summary>
        /// <param name="text"></param>
        /// <param name="salt"></param>
        public static void DeCrypt(ref string text, string salt)
        {
            try
            {
                using (AesManaged AesManaged = new AesManaged())
                {
                    Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes(salt));
                    AesManaged.Key = rfc2898DeriveBytes.GetBytes(16);
                    AesManaged.IV = AesManaged.Key;
                    using (MemoryStream memoryStream = new MemoryStream())
                    {

                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, AesManaged.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            // Invalid Base64 or a wrong salt throws here or when the padding is
                            // checked, and the catch then sets text to empty, so a failure looks
                            // the same as an empty plaintext.
                            byte[] bytes = Convert.FromBase64String(text);
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            // Flush does not complete decryption; the last block is decrypted and
                            // unpadded when the using block disposes the stream, which is why
                            // memoryStream is read only after it.
                            cryptoStream.Flush();
                        }

                        byte[] array = memoryStream.ToArray();
                        string str = Encoding.UTF8.GetString(array, 0, array.Length);
                        text = str;
                    }
                }

            }
            catch { text = string.Empty; }
        }

        public string Salt { get; internal set; }

        public Crypt(string _salt)
        {
            Salt = _salt;
        }
        /// <summary>
        /// En Crypts the value
        /// </summary>
        /// <param name="text"></param>
        public void EnCrypt(ref string text) { EnCrypt(ref text, Salt); }

        /// <summary>
        /// De Crypts the Value
        /// </summary>
        /// <param name="text"></param>
        public void DeCrypt(ref string text) { DeCrypt(ref text, Salt); }

        #region Hash-Helper
        /// <summary>
        /// Calculates a valid Hashvalue
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string GetSHA512Hash(string s)
        {
            // Hashes the ASCII bytes of s, so each non-ASCII character becomes '?' first; the
            // 64-byte digest becomes 128 lowercase hex characters.
            SHA512CryptoServiceProvider cryptoServiceProvider = new SHA512CryptoServiceProvider();
            byte[] hash = cryptoServiceProvider.ComputeHash(Encoding.ASCII.GetBytes(s));
            string empty = "";
            // Each byte becomes two hex digits, e.g. 10 gives "a", which is padded to "0a".
            for (int index = 0; index < hash.Length; ++index)
                empty += Convert.ToString(hash[index], 16).PadLeft(2, '0');
            return empty;
        }
        #endregion

        /// <summary>
        /// Creates a random String by the given Length.
        /// </summary>
        /// <param name="Length"></param>
        /// <returns></returns>
        public static string RandomString(Int64 Length = 64)
        {
            Random random = new Random();
            StringBuilder stringBuilder = new StringBuilder();
            // random.Next(254) yields 0 to 253, so each character has code 0 to 253, control
            // characters included; a Length of 0 or less gives an empty string.
            for (Int64 index = 0; index < Length; ++index)
                stringBuilder.Append(Convert.ToChar((byte)random.Next((int)byte.MaxValue - 1)).ToString() ?? "");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Random string of the given length, made only of the allowed characters
        /// </summary>
        public static string RandomString(int Length, string AllowedChars)
        {
            Random random = new Random();
            StringBuilder stringBuilder = new StringBuilder();
            // An empty AllowedChars with a positive Length throws, because random.Next(0) returns
            // 0 and index 0 does not exist.
            for (int index = 0; index < Length; ++index)
                stringBuilder.Append(AllowedChars[random.Next(AllowedChars.Length)]);
            return stringBuilder.ToString();
        }
    }
}
