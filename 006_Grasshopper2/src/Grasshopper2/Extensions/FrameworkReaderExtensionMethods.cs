using System;
using System.IO;

namespace Grasshopper2.Extensions
{
	/// <summary>
	/// Supplies some useful extension methods for the BinaryReader class.
	/// </summary>
	public static class FrameworkReaderExtensionMethods
	{
		/// <summary>
		/// Reads an Int32 from this buffer, applying the correct endianness in the process.
		/// </summary>
		/// <param name="reader">Self</param>
		/// <param name="endian">The byte endianness to assume.</param>
		/// <returns>An Int32 value read from this stream.</returns>
		public static int ReadInt32(this BinaryReader reader, Endianness endian)
		{
			// The system byte order is read as it is. Any other value is taken to be the opposite
			// order and the bytes are reversed. Fewer than four bytes left makes BitConverter
			// throw an exception.
			if ((endian == Endianness.Little) == BitConverter.IsLittleEndian)
				return reader.ReadInt32();

			var bytes = reader.ReadBytes(sizeof(int));
			Array.Reverse(bytes);
			return BitConverter.ToInt32(bytes, 0);
		}
	}
}
