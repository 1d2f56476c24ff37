/*
 * Declares callback delegate types that receive a code item or an extended item.
 */
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public delegate void CodeAspectHandler(ICodeItem item);
  public delegate void CodeAspectExHandler(ICodeItemEx item);
}
