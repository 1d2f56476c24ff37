/*
 * Declares a toggle that holds a value, a default and a value-or-default view. The value can also
 * be set through an index, and Apply, Reset and Skip operations are offered.
 */
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor.Aspects;


public interface IToggleAspect<T> : IAspect
{
      bool Enabled { get; set; }
      T Default { get; set; }
      T ValueOrDefault { get; set; }
      T Value { get; set; }
      int ValueIndex { get; set; }
      void Apply();
      void Reset();
      void Skip();
}
