/*
 * Opens the named colour palette editor form and returns success without asking for any input.
 */
using System.Runtime.InteropServices;


using Grasshopper2.Testing;

using Rhino;
using Rhino.Commands;

namespace GrasshopperPlugin;

[Guid("637EFC67-5DDA-4B0E-87F4-46F42A530D59")]
[CommandStyle(Style.ScriptRunner)]
public class Grasshopper2PaletteEditorCommand : Grasshopper2AbstractCommand
{
  public override string EnglishName => "GH2PaletteEditor";

  protected override Result Run(RhinoDoc doc, RunMode mode)
  {
    NamedColourPaletteForm.ShowForm();
    return Result.Success;
  }
}
