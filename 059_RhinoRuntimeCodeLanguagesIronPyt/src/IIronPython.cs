using System;

namespace Rhino.Runtime.Code.Languages.IronPython2;

/// <summary>
/// Defines the interface for IronPython language implementations.
/// </summary>
public interface IIronPython : ILanguage, IEquatable<ILanguage>
{
  /// <summary>
  /// Gets the runtime identifier for this IronPython implementation.
  /// </summary>
  string RuntimeId { get; }
}
