namespace GrasshopperIO.DataBase
{
    using System.IO;

    /// <summary>
    /// Interface for serializable DataBase objects to enable standardized serialization and deserialization.
    /// </summary>
    interface ISerializable
    {
        /// <summary>
        /// Write and Read must handle the same fields in the same order.
        /// </summary>
        void Write(BinaryWriter writer);
        void Read(BinaryReader reader);
    }
}
