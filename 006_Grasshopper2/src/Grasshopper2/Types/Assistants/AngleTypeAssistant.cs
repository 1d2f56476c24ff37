/*
 * Supplies comparison, validation, text keys, descriptions and parsing for Angle values,
 * registered under the constructor name "angle".
 */
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;

namespace Grasshopper2.Types.Assistants
{
  public sealed class AngleTypeAssistant : TypeAssistant<Angle>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Angle;
    public AngleTypeAssistant() : base("angle")
    { }
    public override bool Same(Angle a, Angle b) => a.Equals(b);
    public override int Sort(Angle a, Angle b) => a.CompareTo(b);
    /// <summary>
    /// Keys on radians only, so two angles with equal radians give the same text whatever their
    /// kind.
    /// </summary>
    public override Text Text(Angle instance) => Prose.Text.Create("angle:", instance.Radians);
    public override Angle Copy(Angle instance) => instance;
    /// <summary>
    /// Valid only when Validity.Describe adds nothing to the sentence; otherwise the sentence
    /// becomes the reason.
    /// </summary>
    public override bool Test(Angle instance, out string invalidReason)
    {
      Sentence s = new Sentence();
      Validity.Describe(s, instance.AngleValue, "angle");
      if (s.Count == 0)
      {
        invalidReason = null;
        return true;
      }
      invalidReason = s;
      return false;
    }
    /// <summary>
    /// Degree angles print as they are; other kinds add their degree equivalent in brackets.
    /// </summary>
    public override string DescribePrimary(Pear<Angle> pear)
    {
      if (pear.Item.Kind == AngleKind.Degree) return pear.Item.ToString();
      return $"{pear.Item} ({Angle.FromDegrees(pear.Item.Degrees)})";
    }
    public override string DescribeSecondary(Pear<Angle> pear)
    {
      return pear.Item.Kind.ToString();
    }
    public override string Format(Angle instance) => instance.ToString();
    /// <summary>
    /// Tries a numeric expression first and keeps its result when that result is already an Angle.
    /// </summary>
    public override Result<Angle> Parse(string constructor, string text, Pear<Angle> existing)
    {
      Fragments fragments = Fragments.Create(text);
      var expression = Interpret.NumericExpression(fragments);
      if (expression.Success && expression.Value is Angle angle) return expression.WithValue(angle);
      // A successful expression that isn't an Angle is reinterpreted as an angle from the same
      // fragments. A failed one keeps its failure, with a default Angle as its value.
      return expression.Success ? Interpret.Angle(fragments) : expression.WithValue(new Angle());
    }
  }
}
