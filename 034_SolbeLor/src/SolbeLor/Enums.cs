/*
 * Defines the value sets shared by the update service: target platforms, product editions, release
 * stability levels, log severities, signature check results and download states.
 */
using System;

namespace SolbeLor
{
  /// <summary>
  /// Platforms are bits, so WinAny is 3, MacAny is 12 and Any is 15, and a combined value matches
  /// each of its bits.
  /// </summary>
  [Flags]
  [Serializable]
  public enum Platform
  {
    None = 0,
    Win32 = 1 << 0,
    Win64 = 1 << 1,
    Mac32 = 1 << 2,
    Mac64 = 1 << 3,
    WinAny = Win32 | Win64,
    MacAny = Mac32 | Mac64,
    Any = WinAny | MacAny,
  }

  [Serializable]
  public enum Edition
  {
    None = 0,
    Release = 100,
    Evaluation = 200,
    EvaluationTimed = 250,
    Beta = 300,
    WIP = 400,
  }

  /// <summary>
  /// These values are rounded off versions of what is written to the TelteRaUpdate
  /// webpage
  /// </summary>
  [Serializable]
  public enum StabilityLevel
  {
    Unknown = 0,
    Trunk = 50,
    Daily = 100,
    Weekly = 125,
    ReleaseCandidate = 200,
    Stable = 300,
  }

  [Serializable]
  public enum LogLevel
  {
    Unknown = 0,
    None = 1,
    Exception = 2,
    Error = 3,
    Warning = 4,
    Success = 5,
    Debug = 6
  }

  public enum DigitalSignatureStatus
  {
    Unknown = 0,
    Valid = 1,
    NotValid = 2
  }

  /// <summary>
  /// InTransit and WaitingToRetry are the two states Product.GetUpdateStatus reports as still
  /// downloading.
  /// </summary>
  public enum DownloadStatus
  {
    InTransit = 0,
    WaitingToRetry = 1,
    Downloaded = 2,
    Cancelled = 3,
    MaximumRetriesReached = 4,
    FileNotFound = 5,
    ErrorOnDownload = 6,
    DigitalSignatureNotValid = 7
  }
}
