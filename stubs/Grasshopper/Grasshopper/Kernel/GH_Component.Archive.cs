// Stand-in for the older node editor's SDK: a component writes its inputs and outputs (their ids,
// wires and kept data) into its archive chunk and reads them back into the parameters it registered.
using GH_IO;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public abstract partial class GH_Component
  {
    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      for (int i = 0; i < Params.Input.Count; i++)
        Params.Input[i].Write(writer.CreateChunk("param_input", i));
      for (int i = 0; i < Params.Output.Count; i++)
        Params.Output[i].Write(writer.CreateChunk("param_output", i));
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      for (int i = 0; i < Params.Input.Count; i++)
        if (reader.FindChunk("param_input", i) is GH_IReader chunk)
          Params.Input[i].Read(chunk);
      for (int i = 0; i < Params.Output.Count; i++)
        if (reader.FindChunk("param_output", i) is GH_IReader chunk)
          Params.Output[i].Read(chunk);
      return true;
    }
  }
}
