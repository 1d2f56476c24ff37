// Stand-in for the host scripting core (Rhino.Runtime.Code): a breakpoint at a line of a code's storage.

namespace Rhino.Runtime.Code.Execution.Debugging;

public class CodeReferenceBreakpoint : DebugBreakpoint
{
  public CodeReferenceBreakpoint(CodeReference reference, bool isActive = true) : base(isActive) { Reference = reference; }

  /// <summary>A breakpoint at <paramref name="lineNumber"/> of <paramref name="code"/>'s storage.</summary>
  public CodeReferenceBreakpoint(ICode code, int lineNumber, bool isActive) : this(new CodeReference(code.Uri, lineNumber), isActive) { }

  public CodeReference Reference { get; }

  /// <summary>The same breakpoint at the same position of the storage at <paramref name="uri"/>.</summary>
  public CodeReferenceBreakpoint With(Uri uri) => new CodeReferenceBreakpoint(new CodeReference(uri, Reference.Position), IsActive);

  public override bool Breaks(ICode code) => code is not null && Reference.References(code.Uri);
}
