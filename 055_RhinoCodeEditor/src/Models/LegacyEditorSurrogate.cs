using System;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models
{
  /// <summary>
  /// Base class for deserialization of v &lt; 8.10 editor preferences snapshots.
  /// </summary>
  public abstract class LegacyEditorSurrogate : ISerializable
  {
    /// <summary>
    /// Surrogates are only read. They are never written back.
    /// </summary>
    protected LegacyEditorSurrogate()
    { }

    /// <summary>
    /// Serialization API.
    /// </summary>
    public virtual void Read(IReader reader)
    { }
    
    // Not used.
    public void Write(IWriter writer)
    {
      // Legacy snapshots are read only, so writing always throws.
      throw new NotSupportedException();
    }
  }
}
