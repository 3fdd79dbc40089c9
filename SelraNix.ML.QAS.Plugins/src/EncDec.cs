/*
 * Decrypt is one static pipeline: the Base64 text becomes bytes, the pass phrase and ASCII salt go
 * through PasswordDeriveBytes to give keySize/8 key bytes, and a CBC decryptor with the ASCII init
 * vector turns the bytes back into UTF-8 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MEC
{
    //
    // Decrypts texts encrypted with Rijndael (CBC) under a key derived from a pass phrase and a salt.
    //
    public class EncDec
    {
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm,
            int passwordIterations, string initVector, int keySize)
        {
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            // keySize is in bits: 256 gives 32 key bytes. The init vector must be one block long,
            // 16 ASCII characters for the default 128-bit block, or CreateDecryptor throws.
            byte[] keyBytes = password.GetBytes(keySize / 8);

            using (RijndaelManaged symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = CipherMode.CBC;
                using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
                {
                    // A wrong key, salt or vector usually shows up here as a
                    // CryptographicException from the padding check.
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
