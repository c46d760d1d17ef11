/*
 * Encrypts and decrypts strings with AES-256 in CBC mode, using a key derived from a passphrase
 * and a salt and carrying the result as Base64. Call Init first, because both Encrypt and Decrypt
 * throw until a key part and a salt are set. SetEncryptionKeyAdditional can then append a suffix
 * to the stored passphrase. The typed helpers at the end turn byte arrays and integers into
 * strings and pass them through the same two string methods.
 */
using System.Security.Cryptography;
using System.Text;

namespace RacingLeagueTools.WEB.Shared.Helpers
{
    public class EncryptionHelper
    {
        private const int KeySize = 256;
        private const int BlockSize = 128;
        private const CipherMode Mode = CipherMode.CBC;
        private const PaddingMode Padding = PaddingMode.PKCS7;
        /// <summary>
        /// Starts empty, so the effective key is just the Init passphrase until a suffix is set.
        /// </summary>
        private string EncryptionKeyAdditional = string.Empty;
        private string EncryptionKeyConst;
        /// <summary>
        /// Concatenation of the two parts, so this is non-empty whenever either part is non-empty.
        /// </summary>
        private string EncryptionKey => EncryptionKeyConst + EncryptionKeyAdditional;
        private string Salt;


        /// <summary>
        /// Must run before any Encrypt or Decrypt call, or the initialization guard in those
        /// methods throws.
        /// </summary>
        public void Init(string encryptionKeyConst, string encryptionSaltConst)
        {
            EncryptionKeyConst = encryptionKeyConst;
            Salt = encryptionSaltConst;
        }

        /// <summary>
        /// Changing the suffix changes the derived AES key, so text encrypted under an earlier
        /// suffix decrypts only with that suffix or with the full key passed explicitly.
        /// </summary>
        public void SetEncryptionKeyAdditional(string encryptionKeyAdditional)
        {
            EncryptionKeyAdditional = encryptionKeyAdditional;
        }

        public string Encrypt(string plainText, string encryptionKey = null)
        {
            // The guard checks the instance key even when an explicit encryptionKey argument is
            // supplied.
            if (string.IsNullOrEmpty(EncryptionKey) || string.IsNullOrEmpty(Salt))
            {
                throw new InvalidOperationException("Encryption class is not initialiazed");
            }

            if (string.IsNullOrWhiteSpace(plainText))
            {
                // Null, empty or whitespace input comes back unchanged and is never encrypted.
                return plainText;
            }
            if (encryptionKey == null)
            {
                encryptionKey = EncryptionKey;
            }

            byte[] cipherTextBytes;

            using (var aesAlgorithm = Aes.Create())
            {
                aesAlgorithm.KeySize = KeySize;
                aesAlgorithm.BlockSize = BlockSize;
                aesAlgorithm.Mode = Mode;
                aesAlgorithm.Padding = Padding;

                //- The key should be 32 bytes, so generate 32 bytes from the passphrase
                //- and transform into the byte array
                var saltedKey = new Rfc2898DeriveBytes(encryptionKey, Encoding.UTF8.GetBytes(Salt), 1000);
                // PBKDF2 with the UTF-8 salt and 1000 iterations gives 32 bytes, which match the
                // 256-bit key size set above.
                var keyBytes = saltedKey.GetBytes(32);
                aesAlgorithm.Key = keyBytes;
                // It is unsafe, better use a unique IV for every ciphered data
                aesAlgorithm.IV = Encoding.UTF8.GetBytes("0123456789ABCDEF");
                aesAlgorithm.Padding = PaddingMode.PKCS7;

                using (var encryptor = aesAlgorithm.CreateEncryptor())
                {
                    // - Convert the string into a byte array
                    var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                    // - Encrypt the data
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                            // Flushing writes the final PKCS7-padded block before the buffer is
                            // read, so a 5-byte plaintext yields 16 cipher bytes and a
                            // 24-character Base64 string.
                            cryptoStream.FlushFinalBlock();
                            cipherTextBytes = memoryStream.ToArray();
                        }
                    }
                }
            }

            return Convert.ToBase64String(cipherTextBytes);
        }

        public string Decrypt(string cipherText, string encryptionKey = null)
        {
            // Same initialization guard as Encrypt, including when an explicit key is passed.
            if (string.IsNullOrEmpty(EncryptionKey) || string.IsNullOrEmpty(Salt))
            {
                throw new InvalidOperationException("Encryption class is not initialiazed");
            }

            if (string.IsNullOrWhiteSpace(cipherText))
            {
                return cipherText;
            }
            if (encryptionKey == null)
            {
                encryptionKey = EncryptionKey;
            }

            // Throws FormatException if the text is not valid Base64.
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            string txtValue;
            using (var aesAlgorithm = Aes.Create())
            {
                aesAlgorithm.KeySize = KeySize;
                aesAlgorithm.BlockSize = BlockSize;
                aesAlgorithm.Mode = Mode;
                aesAlgorithm.Padding = Padding;

                //- The key should be 32 bytes, so generate 32 bytes from the passphrase
                //- and transform into the byte array
                var saltedKey = new Rfc2898DeriveBytes(encryptionKey, Encoding.UTF8.GetBytes(Salt), 1000);
                var keyBytes = saltedKey.GetBytes(32);
                aesAlgorithm.Key = keyBytes;
                // It is unsafe, better use a unique IV for every ciphered data
                aesAlgorithm.IV = Encoding.UTF8.GetBytes("0123456789ABCDEF");

                using (var decryptor = aesAlgorithm.CreateDecryptor())
                {
                    using (var memoryStream = new MemoryStream(cipherTextBytes))
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (var streamReader = new StreamReader(cryptoStream))
                            {
                                txtValue = streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }

            return txtValue;
        }

        #region Additional encryption methods

        /// <summary>
        /// Byte arrays are Base64-encoded first and that text is encrypted, so the output is Base64
        /// of encrypted Base64; null or empty input gives null.
        /// </summary>
        public string Encrypt(byte[] bytes, string encryptionKey = null)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            return Encrypt(Convert.ToBase64String(bytes), encryptionKey);
        }

        public byte[] DecryptToBytesArray(string cipherText, string encryptionKey = null)
        {
            if (string.IsNullOrWhiteSpace(cipherText))
            {
                return null;
            }

            var strValue = Decrypt(cipherText, encryptionKey);
            // Reverses the byte overload by Base64-decoding the decrypted text.
            return Convert.FromBase64String(strValue);
        }

        public string Encrypt(int intValue, string encryptionKey = null)
        {
            // Zero is encoded as null, and DecryptToIntValue maps null back to 0. For example, 42
            // is encrypted as the text "42" and decrypts back to 42.
            if (intValue == 0)
            {
                return null;
            }

            return Encrypt(intValue.ToString(), encryptionKey);
        }

        public int DecryptToIntValue(string cipherText, string encryptionKey = null)
        {
            if (string.IsNullOrWhiteSpace(cipherText))
            {
                return 0;
            }

            var strValue = Decrypt(cipherText, encryptionKey);
            // Decrypted text that is not an integer also yields 0, so it cannot be told apart from
            // an encrypted zero.
            if (!int.TryParse(strValue, out var intValue))
            {
                return 0;
            }

            return intValue;
        }

        #endregion
    }
}
