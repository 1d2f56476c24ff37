// Stand-in for the host scripting core (Rhino.Runtime.Code): options of a package query.

namespace Rhino.Runtime.Code.Environments;

public class EnvironQueryOptions
{
  /// <summary>The most packages a query answers (each environ has its own default when none is set).</summary>
  public int? Limit { get; set; }
}
