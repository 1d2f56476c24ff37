/*
 * Wraps an ICode as SourceCode for previews and copies its inputs and outputs. TryCreate turns any
 * constructor exception into false with a null source, and equality compares only Id.
 */
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Models
{
  public class PreviewSource : SourceCode
  {
    public static bool TryCreate(ICode code, out PreviewSource source)
    {
      source = null;

      try
      {
        source = new PreviewSource(code);
        return true;
      }
      catch { }

      return false;
    }

    protected PreviewSource(ICode code):base(code)
    {
      Inputs = code.Inputs;
      Outputs = code.Outputs;
    }

    public override bool Equals(ICode other)
    {
      if (other is null)
        return false;

      return Id == other.Id;
    }
  }
}
