using System.IO;
using System.Security.Cryptography;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// Password based encryption of small values (such as the stored certificate password):
    /// the key and IV come from the password and salt through Rfc2898DeriveBytes, the data is AES encrypted.
    /// </summary>
    public static class HelperEDStream
    {
        public static byte[] Encrypt(byte[] data, string password, byte[] salt)
        {
            return Transform(data, password, salt, true);
        }

        public static byte[] Decrypt(byte[] data, string password, byte[] salt)
        {
            return Transform(data, password, salt, false);
        }

        private static byte[] Transform(byte[] data, string password, byte[] salt, bool encrypt)
        {
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(password, salt))
            using (Aes aes = Aes.Create())
            {
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
                using (MemoryStream output = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(output, encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                    }
                    return output.ToArray();
                }
            }
        }
    }
}
