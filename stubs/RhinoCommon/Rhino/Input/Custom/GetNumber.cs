// Stand-in for the host SDK: Rhino.Input.Custom.GetNumber, asks for a number within optional limits.
namespace Rhino.Input.Custom
{
  public class GetNumber : GetBaseClass
  {
    double m_lower = double.MinValue, m_upper = double.MaxValue;
    bool m_lower_strict, m_upper_strict;

    public GetNumber() { }

    /// <summary>
    /// Enter does not return this default in this stub: it only fills the stored number and prompt
    /// default, and Enter is refused unless AcceptNothing is on. In Rhino, Enter gives
    /// GetResult.Number with the default.
    /// </summary>
    public void SetDefaultNumber(double defaultNumber)
    {
      m_number = defaultNumber;
      SetCommandPromptDefault(defaultNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public void SetLowerLimit(double lowerLimit, bool strictlyGreaterThan)
    {
      m_lower = lowerLimit;
      m_lower_strict = strictlyGreaterThan;
    }

    public void SetUpperLimit(double upperLimit, bool strictlyLessThan)
    {
      m_upper = upperLimit;
      m_upper_strict = strictlyLessThan;
    }

    public GetResult Get() => Read();

    internal override GetResult? Interpret(string answer)
    {
      if (!TryParseNumber(answer, out double value))
        return null;
      if (value < m_lower || (m_lower_strict && value == m_lower) || value > m_upper || (m_upper_strict && value == m_upper))
        return null;
      m_number = value;
      return GetResult.Number;
    }
  }
}
