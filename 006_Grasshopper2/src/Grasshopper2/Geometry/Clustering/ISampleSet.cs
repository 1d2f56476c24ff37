/*
 * Indexed samples, each readable as an object or as an N-dimensional point, with normalisation,
 * bounds, means, point distribution, kd-trees and k-means clustering, run over all samples or over
 * a chosen index subset.
 */
namespace Grasshopper2.Geometry.Clustering
{
  public interface ISampleSet : IDimensional
  {
    Int32 Count { get; }
    Object this[Int32 index] { get; }
    PointN Point(Int32 index);
    PointN[] Points(Int32[] indices);

    /// <summary>
    /// The overloads differ only in how the target range is given: by default, as a size, or as a
    /// min and max.
    /// </summary>
    Grasshopper2.Geometry.Clustering.ISampleSet NormaliseProjection();
    Grasshopper2.Geometry.Clustering.ISampleSet NormaliseProjection(Double size);
    Grasshopper2.Geometry.Clustering.ISampleSet NormaliseProjection(Double min, Double max);

    BoxN ComputeBoundingBox();
    BoxN ComputeBoundingBox(IEnumerable<Int32> indices);

    PointN ComputeMean();
    PointN ComputeMean(Int32[] indices);
    PointN ComputeMean(Int32 maxSamples, Int32[] indices);
    Double ComputeAxisMean(Int32 axis, Int32 maxSamples);
    Double ComputeAxisMean(Int32 axis, Int32 maxSamples, Int32[] indices);
    /// <summary>
    /// Domain queries report success as a Boolean and return min, mean and max through out
    /// parameters.
    /// </summary>
    Boolean ComputeAxisDomain(Int32 axis, out Double min, out Double mean, out Double max);
    Boolean ComputeAxisDomain(Int32 axis, Int32[] indices, out Double min, out Double mean, out Double max);

    PointN[] DistributePoints(Int32 count, Boolean limitToSet);

    KdTree ComputeKdTree();
    KMeansCluster[] ComputeKMeansClusters(Int32 count);
    /// <summary>
    /// The callback receives the set, the current clusters and the iteration number; returning
    /// Abort asks the clustering to stop.
    /// </summary>
    KMeansCluster[] ComputeKMeansClusters(Int32 count, KMeansIteration callback);
    /// <summary>
    /// These overloads take seed means in place of a cluster count.
    /// </summary>
    KMeansCluster[] ComputeKMeansClusters(PointN[] initialMeans);
    KMeansCluster[] ComputeKMeansClusters(PointN[] initialMeans, KMeansIteration callback);

    IEnumerable<Object> Samples { get; }
    IEnumerator<PointN> Coordinates { get; }
  }
}
