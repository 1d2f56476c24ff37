/*
 * Prompt contract that supplies a prompt text and the items that can be picked.
 */
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

using System.Collections.Generic;
using System.Linq.Expressions;

namespace RhinoCodeEditor.Dialogs
{
  interface IPromptPickValueSelector
  {
    string Prompt { get; }
    IEnumerable<PromptItem> GetValueItems();
  }
}
