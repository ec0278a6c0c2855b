using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Reversible protection of short texts the program keeps for itself (in the registry): AES
    /// with a key derived from a fixed salt and the machine name, a random IV before the cipher
    /// text, all in base64. Text protected on another machine doesn't read back.
    /// </summary>
    public static class EncryptionHelper
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Utils.EncryptionHelper.Salt");

        public static string EncryptSimple(string text)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// The text EncryptSimple was given; empty for text it can't read.
        /// </summary>
        public static string DecryptSimple(string text)
        {
            try
            {
                var data = Convert.FromBase64String(text ?? string.Empty);
                using (var aes = CreateAes())
                {
                    var iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is CryptographicException)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, "EncryptionHelper.DecryptSimple can't read the text", ex);
                return string.Empty;
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(Environment.MachineName, Salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
