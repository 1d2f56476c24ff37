namespace VectorComponents.Graphs.Geodata;

// WGS84 to Dutch national grid (RD New, EPSG:28992) with the Dutch mapping polynomials - the
// same dE/dN model every Netherlands tool uses. Accurate to a few centimetres inside the
// Netherlands, which is far below what a GPS track means.
static class RdCoordinates
{
  public static (double x, double y) FromWgs84(double latitude, double longitude)
  {
    // p and q are offsets from the reference point in units of 10 000 arc-seconds, so 0.36 ×
    // degrees. At the reference point itself the result is (155000, 463000).
    var p = 0.36 * (latitude - 52.1551744);
    var q = 0.36 * (longitude - 5.38720621);

    double T(int i, int j) { return Pow(p, i) * Pow(q, j); }

    var x = 155000
          + 190094.945 * T(0, 1) - 11832.228 * T(1, 1) - 114.221 * T(2, 1) - 32.391 * T(0, 3)
          - 0.705 * T(1, 0) - 2.340 * T(3, 1) - 0.608 * T(1, 3) - 0.008 * T(0, 2) + 0.148 * T(2, 3);

    var y = 463000
          + 309056.544 * T(1, 0) + 3638.893 * T(0, 2) + 73.077 * T(2, 0) - 157.984 * T(1, 2)
          + 59.788 * T(3, 0) + 0.433 * T(0, 1) - 6.439 * T(2, 2) - 0.032 * T(1, 1) + 0.092 * T(0, 4) - 0.054 * T(1, 4);

    return (x, y);
  }

  static double Pow(double value, int power)
  {
    double result = 1;
    // Powers here are small non-negative integers, and a power of 0 gives 1.
    for (int i = 0; i < power; i++) result *= value;
    return result;
  }
}
