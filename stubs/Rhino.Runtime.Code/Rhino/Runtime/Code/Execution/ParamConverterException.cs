// Stand-in for the host scripting core (Rhino.Runtime.Code): raised by a parameter value converter (used the wrong way, or
// failing to convert).

namespace Rhino.Runtime.Code.Execution;

public class ParamConverterException : Exception
{
  public ParamConverterException(string message) : base(message) { }

  /// <summary>Throws unless the converter is asked to convert values coming into the script.</summary>
  public static void AssertIncoming(IParamValueConverter converter, ConvertDirection direction)
  {
    if (direction != ConvertDirection.Incoming)
      throw new ParamConverterException($"{converter.Id} converts incoming values only");
  }

  /// <summary>Throws unless the converter is asked to convert values going out of the script.</summary>
  public static void AssertOutgoing(IParamValueConverter converter, ConvertDirection direction)
  {
    if (direction != ConvertDirection.Outgoing)
      throw new ParamConverterException($"{converter.Id} converts outgoing values only");
  }
}
