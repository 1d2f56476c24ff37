namespace VectorComponents.Graphs.Geodata;

// A road network as arrays: node positions in X and Y, and for each edge the nodes it joins
// (A to B), whether it is one-way, its speed and a tag.
sealed class RoadGraph
{
  /// <summary>
  /// The arrays are indexed in parallel: X and Y by node, and A, B, OneWay, Speeds and Tags by
  /// edge. Each value in A and B is an index into X and Y.
  /// </summary>
  public double[] X;
  public double[] Y;
  public int[] A;
  public int[] B;
  public bool[] OneWay;
  public byte[] Speeds;
  public int[] Tags;

  public int NodeCount { get { return X.Length; } }
  public int EdgeCount { get { return A.Length; } }
}
