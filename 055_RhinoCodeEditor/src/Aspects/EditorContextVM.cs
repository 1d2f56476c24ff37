/*
 * Routes the base run-context aspect's event callbacks through the Eto application's Invoke, so
 * each handler runs on the UI thread.
 */
using System;

using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Aspects
{
    public class EditorContextVM : RunContextAspect
    {
        protected override void InvokeEvent(Action action)
        {
            Application.Instance.Invoke(action);
        }
    }
}
