/*
 * Angle units, where Seximal is numbered 6 though it is declared third.
 */
namespace Grasshopper.Types.Numeric
{
    public enum AngleKind
    {
        Radian = 0,
        Degree = 1,
        Seximal = 6,
        Turn = 2,
        Spread = 3,
        Grade = 4
    }
}
