/*
 * Checks the p-value component on three samples: its single output must be the two-sided
 * probability, to four decimals.
 */
using MathsComponents.Statistics;

namespace MathsComponentsTests
{
  public class PValueTests
  {
    [Fact]
    public void PValueFromSamplesGivesTheProbabilityNotTheTStatistic()
    {
      // 1, 2, 3 against 0: t = 2 / (1 / √3) ≈ 3.46 with 2 degrees of freedom, two-sided p ≈ 0.0742.
      var pv = new PValueFromSamples();
      pv.In(0, 1.0, 2.0, 3.0);
      Solve.Run(pv);
      Assert.Equal(0.0742, Assert.Single(pv.Out<double>(0)), 4);
    }
  }
}
