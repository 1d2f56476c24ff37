/*
 * An untyped view of a parse outcome: success and error text, Start and After positions, the
 * matched text, and the value as an object.
 */
namespace Grasshopper2.Parsing
{
  public interface IResult
  {
    bool      Success { get; }
    string      Error { get; }

    int         Start { get; }
    int         After { get; }
    string       Text { get; }

    object      Value { get; }

    Result<Q> WithValue<Q>(Q newValue);
  }
}
