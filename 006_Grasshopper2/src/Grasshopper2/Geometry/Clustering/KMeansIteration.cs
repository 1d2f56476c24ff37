/*
 * Hook called on each k-means iteration; returning ProcessInstruction.Abort requests that
 * clustering stop early.
 */
namespace Grasshopper2.Geometry.Clustering
{
  public delegate ProcessInstruction KMeansIteration(ISampleSet set, KMeansCluster[] clusters, Int32 iteration);
}
