using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

// ReSharper disable once CheckNamespace
namespace RhinoCodePlatform.GH;

/// <summary>
/// Represents some information about a script instance.
/// </summary>
/// <remarks>
/// This is not a cache but could be used as a starting
/// point for caching.
/// </remarks>
public sealed class ScriptInstanceInfo
{
  /// <summary>
  /// Signature of the script text at creation; the empty default makes Empty match only code whose
  /// signature equals it.
  /// </summary>
  readonly string _textSignature = string.Empty;

  /// <summary>Gets the empty state.</summary>
  public static ScriptInstanceInfo Empty { get; } = new();

  /// <summary>Creates a new instance of script info.</summary>
  public ScriptInstanceInfo() { }

  /// <summary>Creates a new instance of script info.</summary>
  public ScriptInstanceInfo(ICode code, bool hasInstance,
    bool hasSolveOverrides, bool hasPreviewOverrides,
    ScriptModeTransition transition)
  {
    _textSignature = GetSignature(code);
    HasInstance = hasInstance;
    HasSolveOverrides = hasSolveOverrides;
    HasPreviewOverrides = hasPreviewOverrides;
    ModeTransition = transition;
  }

  /// <summary>
  /// Copies every field except the transition, which the caller supplies.
  /// </summary>
  private ScriptInstanceInfo(ScriptInstanceInfo other,
    ScriptModeTransition transition)
  {
    _textSignature = other._textSignature;
    HasInstance = other.HasInstance;
    HasSolveOverrides = other.HasSolveOverrides;
    HasPreviewOverrides = other.HasPreviewOverrides;
    ModeTransition = transition;
  }

  /// <summary>Gets if the instance was found.</summary>
  public bool HasInstance { get; }

  /// <summary>Gets if the instance has default solve overrides.</summary>
  public bool HasSolveOverrides { get; }

  /// <summary>Gets if the instance has default preview overrides.</summary>
  public bool HasPreviewOverrides { get; }

  /// <summary>Gets the transition state of this instance info.</summary>
  public ScriptModeTransition ModeTransition { get; }

  /// <summary>Determine if the instance info is valid for a code.</summary>
  public bool IsValid(ICode code)
    => GetSignature(code) == _textSignature;

  /// <summary>
  /// Creates a new instance of <see cref="ScriptInstanceInfo"/>
  /// without the transition state.
  /// </summary>
  /// <returns>A new instance.</returns>
  public ScriptInstanceInfo WithoutTransition()
    => new(this, ScriptModeTransition.None);

  private static string GetSignature(ICode icode)
    => StorageCharData.ComputeSignature(icode.Text);
}
