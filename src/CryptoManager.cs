/*
 * Encrypts strings with AES using a key derived from a password. DeriveKeyFromPassword turns a
 * password into a 32-byte key with PBKDF2. Encrypt returns Base64 text holding a random IV
 * followed by the ciphertext, and Decrypt splits that IV back off. Both calls must get the same
 * key, and because the salt is fixed, the same password always yields the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class CryptoManager
{
    private static readonly byte[] STATIC_SALT = Encoding.UTF8.GetBytes("YOUR_SALT_PLACEHOLDER");

    public static byte[] DeriveKeyFromPassword(string password)
    {
        // 10.000 Iterationen PBKDF2 macht Brute-Force von Hackern sehr teuer
        using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, STATIC_SALT, 10000))
        {
            // 32 bytes gives an AES-256 key; with this constructor Rfc2898DeriveBytes uses
            // HMAC-SHA1.
            return pbkdf2.GetBytes(32);
        }
    }

    public static string Encrypt(string plainText, byte[] key)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = key;
            // A fresh random IV on each call means encrypting the same text twice gives different
            // output.
            aesAlg.GenerateIV();

            var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                // The IV is written first and unencrypted, so Decrypt can read it back from the
                // first 16 bytes.
                msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                {
                    swEncrypt.Write(plainText);
                }

                // ToArray runs only after the writer and CryptoStream are disposed, which flushes
                // the final padded block; reading earlier would drop it.
                return Convert.ToBase64String(msEncrypt.ToArray());
            }
        }
    }
    // Mit einem Passwort-Byte-Array wird der übergebene Text entschlüsselt und zurückgegeben
    public static string Decrypt(string cipherTextBase64, byte[] key)
    {
        // Input must be Base64 of at least 16 bytes, and the key must be the one used by Encrypt,
        // or the original text does not come back.
        byte[] fullCipher = Convert.FromBase64String(cipherTextBase64);

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = key;

            // die IV aus ersten 16 Bytes extrahieren
            byte[] iv = new byte[16];
            Array.Copy(fullCipher, 0, iv, 0, iv.Length);
            aesAlg.IV = iv;

            var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            // Rohdaten ab Byte 16 in den Decoder
            using (MemoryStream msDecrypt = new MemoryStream(fullCipher, 16, fullCipher.Length - 16))
            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
            {
                return srDecrypt.ReadToEnd();
            }
        }
    }
}
