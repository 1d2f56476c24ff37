// Stand-in for the host SDK: Rhino.Input.Custom.OptionDouble, a number command-line option with optional limits.
namespace Rhino.Input.Custom
{
  public class OptionDouble
  {
    public OptionDouble(double initialValue)
    {
      CurrentValue = initialValue;
    }

    public OptionDouble(double initialValue, double lowerLimit, double upperLimit) : this(initialValue)
    {
      LowerLimit = lowerLimit;
      UpperLimit = upperLimit;
    }

    public OptionDouble(double initialValue, bool setLowerLimit, double limit) : this(initialValue)
    {
      if (setLowerLimit)
        LowerLimit = limit;
      else
        UpperLimit = limit;
    }

    public double CurrentValue { get; set; }
    internal double LowerLimit { get; } = double.MinValue;
    internal double UpperLimit { get; } = double.MaxValue;
  }
}
