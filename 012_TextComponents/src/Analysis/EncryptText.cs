/*
 * Grasshopper component that encrypts a text with AES and returns Base64; its static Encrypt and
 * Decrypt are also called by the decrypt component. Both derive the key by hashing the UTF-8 key
 * text with SHA-256, and Encrypt writes a random 16-byte IV ahead of the ciphertext so Decrypt can
 * read it back.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

namespace TextComponents.Analysis
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-1479-438f-b5a9-fbdd5425609c")]
    [Author("ObleDor")]
    public sealed class EncryptText : Component
    {
        public EncryptText() :
          base(new Nomen("Encrypt Text", "Encrypt a text using a key.", "Text", "Encoding", 10, Rank.Normal)) { }
        public EncryptText(IReader reader) : base(reader) { }

        public const string DefaultKey = "UseALongKeyToBeMoreSecure";

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Text", "Tx", "Text to encrypt.", Access.Item, Requirement.MustExist).Set("ABCDE12345");
            inputs.AddText("Key", "Ky", "Encryption key.", Access.Item, Requirement.MustExist).Set(DefaultKey);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Text", "Tx", "Encrypted text.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string data);
            access.GetItem(1, out string key);
            access.SetItem(0, Encrypt(data, key));
        }

        /// <summary>
        /// For the default "ABCDE12345": 10 UTF-8 bytes pad to one 16-byte block, plus the 16-byte
        /// IV gives 32 bytes, which Base64 renders as 44 characters.
        /// </summary>
        public static string Encrypt(string data, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 256;
                aes.BlockSize = 128;
                // SHA-256 yields 32 bytes, matching the 256-bit KeySize, so a key text of any
                // length becomes a valid AES key.
                aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
                // A new IV per call means the same text and key give different output each time.
                aes.GenerateIV();

                using (MemoryStream mem = new MemoryStream())
                {
                    // prepend the IV
                    mem.Write(aes.IV, 0, aes.IV.Length);

                    // Disposing the writer and then the CryptoStream flushes the final padded
                    // block into mem; ToArray runs only after both have closed, which a
                    // MemoryStream still allows.
                    using (CryptoStream crypto = new CryptoStream(mem, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        using (var writer = new StreamWriter(crypto))
                        {
                            writer.Write(data);
                        }
                    }
                    return System.Convert.ToBase64String(mem.ToArray());
                }
            }
        }

        public static string Decrypt(string encryptedData, string key)
        {
            // Text that is not valid Base64 throws here.
            byte[] ee = System.Convert.FromBase64String(encryptedData);

            using (Aes aes = Aes.Create())
            {
                // No mode or padding is set here, so the Aes defaults, CBC and PKCS7, must match
                // what Encrypt sets; the default 128-bit block gives the 16 IV bytes read below.
                aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key));

                // get first bytes of IV and use it to decrypt
                byte[] iv = new byte[aes.BlockSize / 8];
                System.Array.Copy(ee, 0, iv, 0, iv.Length);
                aes.IV = iv;

                using (MemoryStream mem = new MemoryStream(ee, iv.Length, ee.Length - iv.Length))
                {
                    using (CryptoStream crypto = new CryptoStream(mem, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (var reader = new StreamReader(crypto))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
