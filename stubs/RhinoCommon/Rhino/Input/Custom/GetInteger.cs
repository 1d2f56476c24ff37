// Stand-in for the host SDK: Rhino.Input.Custom.GetInteger, asks for a whole number within optional limits.
using System.Globalization;

namespace Rhino.Input.Custom
{
  public class GetInteger : GetBaseClass
  {
    int m_lower = int.MinValue, m_upper = int.MaxValue;
    bool m_lower_strict, m_upper_strict;

    public GetInteger() { }

    /// <summary>
    /// Enter does not return this default in this stub: it only fills the stored number and prompt
    /// default, and Enter is refused unless AcceptNothing is on. In Rhino, Enter gives
    /// GetResult.Number with the default.
    /// </summary>
    public void SetDefaultInteger(int defaultValue)
    {
      m_number = defaultValue;
      SetCommandPromptDefault(defaultValue.ToString(CultureInfo.InvariantCulture));
    }

    public void SetLowerLimit(int lowerLimit, bool strictlyGreaterThan)
    {
      m_lower = lowerLimit;
      m_lower_strict = strictlyGreaterThan;
    }

    public void SetUpperLimit(int upperLimit, bool strictlyLessThan)
    {
      m_upper = upperLimit;
      m_upper_strict = strictlyLessThan;
    }

    public GetResult Get() => Read();

    public new int Number() => (int)base.Number();

    internal override GetResult? Interpret(string answer)
    {
      if (!int.TryParse(answer, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        return null;
      if (value < m_lower || (m_lower_strict && value == m_lower) || value > m_upper || (m_upper_strict && value == m_upper))
        return null;
      m_number = value;
      return GetResult.Number;
    }
  }
}
