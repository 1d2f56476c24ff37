// Stand-in for the host SDK: Rhino.DocObjects.SectionStyle, the hatch an object shows where it is cut by a section.
namespace Rhino.DocObjects
{
  public class SectionStyle
  {
    public int HatchIndex { get; set; } = -1;
    public double HatchRotationRadians { get; set; }
    public double HatchScale { get; set; } = 1.0;
  }
}
