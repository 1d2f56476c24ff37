/*
 * Exposes only an element's kind, as a TeXType value.
 */
namespace Eto.Typesetting;

public interface ITeXElement
{
  TeXType Type { get; }
}
