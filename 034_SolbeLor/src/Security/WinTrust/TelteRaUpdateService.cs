/*
 * Declares uint-backed enumerations for WinTrust verification data: which kind of object is
 * checked, provider flags, whether revocation is checked across the chain, and the state action of
 * a verify call.
 */
using System;

namespace Security.WinTrust
{
  enum WinTrustDataChoice : uint
  {
    File = 1,
    Catalog = 2,
    Blob = 3,
    Signer = 4,
    Certificate = 5
  }

  /// <summary>
  /// Each member is a separate bit, so several flags combine with bitwise OR into one uint value.
  /// </summary>
  [Flags]
  enum WinTrustDataProvFlags : uint
  {
    UseIe4TrustFlag = 0x00000001,
    NoIe4ChainFlag = 0x00000002,
    NoPolicyUsageFlag = 0x00000004,
    RevocationCheckNone = 0x00000010,
    RevocationCheckEndCert = 0x00000020,
    RevocationCheckChain = 0x00000040,
    RevocationCheckChainExcludeRoot = 0x00000080,
    SaferFlag = 0x00000100,
    HashOnlyFlag = 0x00000200,
    UseDefaultOsverCheck = 0x00000400,
    LifetimeSigningFlag = 0x00000800,
    CacheOnlyUrlRetrieval = 0x00001000,
    DisableMD2andMD4 = 0x00002000
  }

  enum WinTrustDataRevocationChecks : uint
  {
    None = 0x00000000,
    WholeChain = 0x00000001
  }

  enum WinTrustDataStateAction : uint
  {
    Ignore = 0x00000000,
    Verify = 0x00000001,
    Close = 0x00000002,
    AutoCache = 0x00000003,
    AutoCacheFlush = 0x00000004
  }
}
