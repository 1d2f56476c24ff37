/*
 * Grasshopper component that turns a Base64 ciphertext and a key back into plain text by calling
 * EncryptText.Decrypt, which hashes the key, reads the IV from the front of the data and decrypts
 * the rest.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Analysis
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-cca2-4072-b5c6-63722f4a0e3f")]
    [Author("ObleDor")]
    public sealed class DecryptText : Component
    {
        public DecryptText() :
          base(new Nomen("Decrypt Text", "Decrypt a text using a key.", "Text", "Encoding", 10, Rank.Normal)) { }
        public DecryptText(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default is made by running EncryptText.Encrypt on a sample with the same key as
            // the Key default, so the two defaults decrypt to that sample; Encrypt draws a new IV
            // on each call, so this text differs between instances.
            inputs.AddText("Text", "Tx", "Encrypted text to decrypt.", Access.Item, Requirement.MustExist).Set(EncryptText.Encrypt("ABCDE12345", "UseALongKeyToBeMoreSecure"));
            inputs.AddText("Key", "Ky", "Encryption key.", Access.Item, Requirement.MustExist).Set("UseALongKeyToBeMoreSecure");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Text", "Tx", "Decrypted text.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string data);
            access.GetItem(1, out string key);
            access.SetItem(0, EncryptText.Decrypt(data, key));
        }
    }
}
