/*
 * Prompt contract with a prompt text that checks a string value through CanSelect's Result and
 * takes a value through Select.
 */
using RhinoCodeEditor.UI;

using Eto.Forms;
using Eto.Drawing;

using Rhino.Runtime.Code;

using System.Linq.Expressions;

namespace RhinoCodeEditor.Dialogs
{
  interface IPromptGetValueSelector
  {
    string Prompt { get; }
    Result CanSelect(string value);
    void Select(string value);
  }
}
