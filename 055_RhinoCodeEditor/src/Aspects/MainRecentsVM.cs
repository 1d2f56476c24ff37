/*
 * Pairs RecentsAspect with IMainRecents for the main editor, adding no members.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  public class MainRecentsVM : RecentsAspect, IMainRecents
  {
    public MainRecentsVM()
    { }
  }
}
