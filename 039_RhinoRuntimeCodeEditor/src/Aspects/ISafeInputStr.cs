/*
 * Extends the typed input with a string form of its value.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ISafeInputStr<T> : ISafeInput<T>
{
  string ValueStr { get; set; }
}
