using System;

namespace BlockEdit
{
  static class TypeCode
  {
    public const UInt32 TCODE_USER      = 0x40000000;   // leave (TCODE_USER | TCODE_CRC) bit free
    public const UInt32 TCODE_CRC       = 0x00008000;
    /// <summary>
    /// Both the user and CRC bits set, 0x40000000 | 0x00008000.
    /// </summary>
    public const UInt32 TCODE_ANONYMOUS_CHUNK = 0x40008000; // (TCODE_USER | TCODE_CRC)

    public const UInt32 TCODE_TABLE     = 0x10000000;   // start of any table
    public const UInt32 TCODE_TABLEREC  = 0x20000000;   // start of any record in any table

    /// <summary>
    /// All bits set, so it never collides with table or record codes, which each set one high bit.
    /// </summary>
    public const UInt32 TCODE_ENDOFTABLE= 0xFFFFFFFF;   // end of a table

    // NOTE - this must be the last code written to archive files.
    public const UInt32 TCODE_ENDOFFILE = 0x00007FFF;   // last tcode in file
  }
}
