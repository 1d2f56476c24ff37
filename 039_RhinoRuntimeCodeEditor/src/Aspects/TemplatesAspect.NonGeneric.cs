/*
 * Marks templates as always having a library available, since HasLibrary is fixed to true.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Resources;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class TemplatesAspect : Aspect, ITemplatesAspect
  {
    public bool HasLibrary { get; } = true;
  }
}
