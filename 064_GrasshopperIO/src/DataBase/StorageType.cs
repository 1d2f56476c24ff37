using System;
using System.Linq;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Provides the type of value stored in each database entry.
  /// </summary>
  public enum StorageType : Int32
  {
    /// <summary>8bit integer value representing boolean values, i.e. either True (1) or False (0).</summary>
    Boolean = 0x01,

    /// <summary>8bit value.</summary>
    Byte = 0x02,
    
    /// <summary>32bit (4-byte) signed integer value.</summary> 
    Integer32 = 0x04,
    
    /// <summary>32bit (4-byte) unsigned integer value.</summary>
    UInteger32 = 0x08,
    
    /// <summary>64bit (8-byte) signed integer value.</summary> 
    Integer64 = 0x10,

    /// <summary>64bit (8-byte) unsigned integer value.</summary>
    UInteger64 = 0x20,

    /// <summary>64bit (8-byte) signed integer value, representing the number of ticks since 11:59:59 MidNight (00:00:00) on the 1st of January year 1 in the proleptic Gregorian calendar.</summary>
    DateTime64 = 0x40, 

    /// <summary>128bit (16-byte) unsigned integer value representing a GUID value.</summary>
    Guid128 = 0x80,

    /// <summary>An entire array of bytes can be packed in as a single value, and can have an arbitrary length.</summary>
    BigInteger = 0x100,
    
    /// <summary>32bit (4-byte) floating point IEEE754 single precision real value.</summary> 
    Float32 = 0x200,
    
    /// <summary>64bit (8-byte) floating point IEEE754 double precision real value.</summary> 
    Float64 = 0x400,
    
    /// <summary>96bit (12-byte) floating point IEEE754 real value.</summary>
    Decimal96 = 0x800,
    
    /// <summary>128bit (16-byte) floating point complex value (64bit real and imaginary components).</summary>
    Complex128 = 0x1000, 

    /// <summary>Version information value. This value consists of 4 consequtive 32bit signed integers.</summary>
    Version = 0x2000,

    /// <summary>An arbitrary length unicode encoded string value.</summary>
    String = 0x4000,

    /// <summary>An arbitrary length byte value, that represents data serialized by an internal .NET algorithm.</summary>
    Serializable = 0x8000,

    /// <summary>An arbitrary length unicode encoded string, used to store filepath data. This value is identical to the regular string value, but represents data which may additionally warrant specialized parsing from an integration stand-point.</summary>
    FilePath = 0x10000
  }
}
