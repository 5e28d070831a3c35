using System;
using System.IO;
using System.Security.Cryptography;

namespace GenericHid
{
    /// <summary>
    /// Password-based encryption of code files: AES-256-CBC with keys derived from the password
    /// (PBKDF2), and an HMAC-SHA256 over the result so that a wrong password or a foreign file is
    /// refused. File layout: salt (16) | IV (16) | cipher text | HMAC (32).
    /// </summary>
    static class EncDec
    {
        const int SaltSize = 16;
        const int IvSize = 16;
        const int MacSize = 32;
        /// <summary>
        /// Changing Iterations, SaltSize or IvSize makes every existing code file fail to decrypt.
        /// </summary>
        const int Iterations = 10000;

        public static byte[] Encrypt(byte[] data, string password)
        {
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
                rng.GetBytes(iv);
            }

            byte[] aesKey, macKey;
            DeriveKeys(password, salt, out aesKey, out macKey);

            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(salt, 0, SaltSize);
                ms.Write(iv, 0, IvSize);
                using (Aes aes = Aes.Create())
                using (ICryptoTransform encryptor = aes.CreateEncryptor(aesKey, iv))
                {
                    // Aes.Create defaults to CBC with PKCS7 padding, so the cipher text is 1 to 16
                    // bytes longer than data; empty data still gives one 16-byte block.
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    ms.Write(cipher, 0, cipher.Length);
                }
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                {
                    // The MAC covers salt, IV and cipher text. GetBuffer can be longer than what
                    // was written, hence the explicit length.
                    byte[] mac = hmac.ComputeHash(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.Write(mac, 0, MacSize);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Throws CryptographicException on a wrong password or a file that is not a code file.
        /// </summary>
        public static byte[] Decrypt(byte[] data, string password)
        {
            // 48 bytes is salt, IV and MAC with no cipher text; anything shorter cannot be split
            // into the layout.
            if (data.Length < SaltSize + IvSize + MacSize)
                throw new CryptographicException("Not an encrypted code file.");

            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);

            byte[] aesKey, macKey;
            DeriveKeys(password, salt, out aesKey, out macKey);

            int macOffset = data.Length - MacSize;
            // The MAC is checked before decrypting, so a wrong password fails here rather than as
            // a padding error.
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
            {
                byte[] mac = hmac.ComputeHash(data, 0, macOffset);
                int diff = 0;
                // Every byte is compared instead of stopping at the first difference, so the time
                // taken does not depend on where they differ.
                for (int i = 0; i < MacSize; i++) diff |= mac[i] ^ data[macOffset + i];
                if (diff != 0)
                    throw new CryptographicException("Wrong password or not a code file.");
            }

            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(aesKey, iv))
            {
                return decryptor.TransformFinalBlock(data, SaltSize + IvSize, macOffset - SaltSize - IvSize);
            }
        }

        static void DeriveKeys(string password, byte[] salt, out byte[] aesKey, out byte[] macKey)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                // The AES key is the first 32 PBKDF2 bytes and the MAC key the next 32; swapping
                // these calls changes both keys.
                aesKey = kdf.GetBytes(32);
                macKey = kdf.GetBytes(32);
            }
        }
    }
}
