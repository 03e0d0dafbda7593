/*
 * Encrypts and decrypts strings with AES using a key read from an embedded resource. Encrypt emits
 * Base64 of a fresh random IV followed by the ciphertext, and Decrypt expects exactly that layout.
 * Text from one helper therefore decrypts in another only when both load the same key bytes.
 */
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace CallAdmin.Core.Data {
    internal class AesCryptoHelper {
        private readonly byte[] _key;

        public AesCryptoHelper() {
            const string resourceName = "CallAdmin.Resources.system.rs";

            Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

            // The resource is copied in 4096-byte chunks and its whole length becomes the key, so
            // it must be a length AES accepts or setting Key throws.
            const int size = 4096;
            byte[] bytes = new byte[size];

            using (MemoryStream memoryStream = new MemoryStream()) {
                int read;

                while((read = resource.Read(bytes, 0, bytes.Length)) > 0) {
                    memoryStream.Write(bytes, 0, read);
                }

                _key = memoryStream.ToArray();
            }
        }

        internal string Encrypt(string input) {
            byte[] data = Encoding.UTF8.GetBytes(input);

            using(Aes aes = Aes.Create()) {
                aes.Key = _key;
                aes.GenerateIV();

                byte[] response;

                using(MemoryStream memoryStream = new MemoryStream()) {
                    memoryStream.Write(aes.IV, 0, aes.IV.Length);

                    using(CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
                        cryptoStream.Write(data, 0, data.Length);
                        // Flushing the final block writes the padding before ToArray copies the
                        // buffer; without it the last block would be missing from the result.
                        cryptoStream.FlushFinalBlock();

                        response = memoryStream.ToArray();
                    }
                }

                return System.Convert.ToBase64String(response);
            }
        }

        internal string Decrypt(string input) {
            byte[] data = System.Convert.FromBase64String(input);
            int result;

            Aes aes = Aes.Create();

            try {
                aes.Key = _key;

                byte[] iv = new byte[aes.IV.Length];
                System.Array.Copy(data, iv, iv.Length);
                aes.IV = iv;

                byte[] response;

                using(MemoryStream memoryStream = new MemoryStream(data, iv.Length, data.Length - iv.Length)) {
                    using(CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Read)) {
                        // Sized to the Base64 text length, which always exceeds the plaintext;
                        // result counts the bytes actually read and only those are decoded.
                        response = new byte[input.Length];
                        result = cryptoStream.Read(response, 0, response.Length);
                    }
                }

                return Encoding.UTF8.GetString(response, 0, result);
            }finally {
                aes?.Dispose();
            }
        }
    }
}
