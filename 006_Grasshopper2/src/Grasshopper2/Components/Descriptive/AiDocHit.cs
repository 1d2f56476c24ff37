/*
 * Immutable search result holding a member's full name, signature, summary and topic tags. A null
 * topics array becomes empty, so Topics is never null.
 */
using System;

namespace Grasshopper2.Components.Descriptive;

/// <summary>
/// A single hit from the documentation search.
/// </summary>
public sealed class AiDocHit
{
  public AiDocHit(string fullName, string signature, string summary, string[] topics)
  {
    FullName = fullName;
    Signature = signature;
    Summary = summary;
    Topics = topics ?? Array.Empty<string>();
  }

  public string FullName { get; }
  public string Signature { get; }
  public string Summary { get; }
  public string[] Topics { get; }
}
