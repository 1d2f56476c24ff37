/*
 * Adds banner and keep-on-top options, each exposed both as a three-way toggle aspect and as a
 * plain bool.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;
public interface IMainGeneralOptions:
  IEditorGeneralOptions,
  IGeneralOptionsAspect,
  IEditorOptionsAspect
{
  string MainOptionsHeader { get; }

  IToggle3WayAspect ShowBannerAspect { get; }
  IToggle3WayAspect KeepOnTopAspect { get; }

  bool ShowBanner { get; }
  bool KeepOnTop { get; }
}
