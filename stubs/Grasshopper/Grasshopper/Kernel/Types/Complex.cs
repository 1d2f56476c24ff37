// Stand-in for the older node editor's SDK: a complex number (real and imaginary part).
namespace Grasshopper.Kernel.Types
{
  public struct Complex
  {
    public Complex(double real, double imaginary)
    {
      Real = real;
      Imaginary = imaginary;
    }

    public double Real { get; set; }
    public double Imaginary { get; set; }

    public override string ToString() => Imaginary < 0 ? $"{Real}-{-Imaginary}i" : $"{Real}+{Imaginary}i";
  }
}
