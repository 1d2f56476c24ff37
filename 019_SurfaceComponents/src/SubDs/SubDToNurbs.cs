/*
 * Converts a SubD into a NURBS polysurface, using packing and extraordinary-vertex options taken
 * from the inputs. Unlike the other SubD components, it only checks whether the input is already a
 * SubD rather than converting through SurfaceBroker. Any other value is passed through unchanged
 * with a warning.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-bd46-4cab-a5dd-3beeb4553430")]
  [Author("AlexM")]
  public sealed class SubDToNurbs : Component
  {
    public SubDToNurbs() : base(new Nomen("SubD To Nurbs", "Convert a subdivision surface into an equivalent polysurface made from NURBS faces.", "Surface", "SubD", 100, Rank.Normal)) { }
    public SubDToNurbs(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("SubD", "Sd", "Subdivision surface to convert.");
      // Packing defaults to true, and the continuity option defaults to G1xx.
      inputs.AddBoolean("Packing", "Pk", "When true, the NURBS patches will be packed.", ("Pack", "Pack adjacent compatible NURBS patches into one."), ("Unpack", "Do not pack compatible patches into larger patches.")).Set(true);
      inputs.AddEnum("Continuity", "Vx", "Continuity handling at extraordinary vertices.", VertexProcess.G1xx);
    }
    protected override void AddOutputs(OutputAdder outputs) => outputs.AddSurface("Nurbs", "Nr", "Polysurface made up from NURBS patches.");
    protected override void Process(IDataAccess access)
    {
      access.GetItem(SubDParam, out object? subD);
      access.GetItem(PackingParam, out bool packing);
      access.GetItem(ContinuityParam, out VertexProcess process);
      if (subD is SubD surface)
      {
        // The options start with no extraordinary-vertex processing. The switch replaces that for
        // each of the four handled VertexProcess values, so any other value keeps None.
        var options = new SubDToBrepOptions(packing, SubDToBrepOptions.ExtraordinaryVertexProcessOption.None);
        switch (process)
        {
          case VertexProcess.G1:
            options.ExtraordinaryVertexProcess = SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1;
            break;
          case VertexProcess.G1x:
            options.ExtraordinaryVertexProcess = SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1x;
            break;
          case VertexProcess.G1xx:
            options.ExtraordinaryVertexProcess = SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG1xx;
            break;
          case VertexProcess.G2:
            options.ExtraordinaryVertexProcess = SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG2;
            break;
        }
        // The Brep produced from the options goes to the single output.
        access.SetItem(NurbsParam, surface.ToBrep(options));
      }
      else
      {
        access.AddWarning("Wrong Type", "The input type is not a subdivision surface. The input will be outputted without conversions.");
        // This branch also takes a null input, which is passed to the output just as any other
        // non-SubD value is.
        access.SetItem(NurbsParam, subD);
      }
    }

    const int SubDParam = 0;
    const int PackingParam = 1;
    const int ContinuityParam = 2;
    const int NurbsParam = 0;
  }
}
