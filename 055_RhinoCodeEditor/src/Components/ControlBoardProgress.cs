/*
 * Abstract progress canvas that adds nothing to a message canvas beyond its message.
 */
namespace RhinoCodeEditor.Components
{
  public abstract class ControlBoardProgress : ControlBoardMessage
  {  
    protected ControlBoardProgress(string message) : base(message)
    {
    }
  }
}
