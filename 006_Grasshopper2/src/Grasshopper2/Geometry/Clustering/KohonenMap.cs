/*
 * Trains a self-organising map: input values become points through the supplied mapping, their
 * per-axis bounds seed a width × height grid of randomly placed neurons, and FitMap presents every
 * point per pass in shuffled order. For each point FitIteration finds the nearest neuron and
 * replaces every array entry with a moved copy, so the neuron array is the only state changed
 * across passes and is what Map returns.
 */
using Grasshopper2.Extensions;
using MathNet.Numerics.Random;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Computes a self-organising Kohonen map for a collection of values.
  /// </summary>
  /// <typeparam name="T">The type of the values to map.</typeparam>
  public sealed class KohonenMap<T>
  {
    private readonly Func<T, PointN> _mapping;

    public KohonenMap(int dimensionality, Func<T, PointN> mapping)
    {
      if (dimensionality < 2)
        throw new ArgumentException("The dimensionality must be higher than or equal to two.");

      Dimensionality = dimensionality;
      _mapping = mapping ?? throw new ArgumentNullException(nameof(mapping));
    }

    public int Dimensionality { get; }

    public KohonenNeuron[] Map(IEnumerable<T> values, int width = 32, int height = 32, int iterations = 12, double tolerance = 0.01, CancellationToken token = default)
    {
      if (width < 2)
        throw new ArgumentException("The map width must be higher than or equal to two.");
      if (height < 2)
        throw new ArgumentException("The map height must be higher than or equal to two.");
      if (tolerance < 1e-32)
        throw new ArgumentException("Tolerance must be bigger than 1e-32");

      token.ThrowIfCancellationRequested();

      // All values are mapped once and reused by every pass; an empty sequence reaches points[0]
      // in Minimum and throws.
      var data = KohonenMap<T>.ToPoints(values, _mapping);
      foreach (var pt in data)
      {
        if (pt.Dimensionality != Dimensionality)
          throw new InvalidOperationException($"The mapping function must produce coordinates of dimensionality {Dimensionality}.");
      }

      // Each neuron coordinate is drawn between these per-axis bounds, so the initial map spans
      // the data's bounding box.
      var min = KohonenMap<T>.Minimum(data);
      var max = KohonenMap<T>.Maximum(data);

      KohonenNeuron[] map = KohonenMap<T>.CreateRandomMap(width, height, min, max);

      KohonenMap<T>.FitMap(map, data, iterations, tolerance, token);

      return map;
    }

    private static PointN[] ToPoints(IEnumerable<T> data, Func<T, PointN> map)
    {
      List<PointN> points = new();
      foreach (var datum in data)
      {
        points.Add(map(datum));
      }
      return points.ToArray();
    }

    private static PointN Minimum(PointN[] points)
    {
      int dim = points[0].Dimensionality;
      double[] min = new double[dim];

      for (int d = 0; d < dim; d++)
      {
        double x = double.MaxValue;

        for (int i = 0; i < points.Length; i++)
        {
          x = Math.Min(x, points[i][d]);
        }

        min[d] = x;
      }

      return new PointN(min);
    }

    private static PointN Maximum(PointN[] points)
    {
      int dim = points[0].Dimensionality;
      double[] max = new double[dim];

      for (int d = 0; d < dim; d++)
      {
        double x = double.MinValue;

        for (int i = 0; i < points.Length; i++)
        {
          x = Math.Max(x, points[i][d]);
        }

        max[d] = x;
      }

      return new PointN(max);
    }

    private static KohonenNeuron[] CreateRandomMap(int width, int height, PointN min, PointN max)
    {
      var rnd = Maths.PseudoRandom.CreateRandomEngine(Maths.Engine.Xoshiro256, 2);

      // U is the outer loop, so the neuron at (u, v) sits at index u * height + v and the last
      // entry has U = width - 1, V = height - 1, which FitIteration relies on.
      KohonenNeuron[] neurons = new KohonenNeuron[width * height];

      int neuron = 0;
      for (int u = 0; u < width; u++)
      {
        for (int v = 0; v < height; v++)
        {
          double[] values = new double[min.Dimensionality];
          for (int d = 0; d < values.Length; d++)
          {
            values[d] = rnd.NextDouble(min[d], max[d]);
          }

          var point = new PointN(values);
          neurons[neuron] = new KohonenNeuron(u, v, point);
          neuron++;
        }
      }

      return neurons;
    }

    private static void FitMap(KohonenNeuron[] map, PointN[] data, int iterations, double tolerance, CancellationToken token)
    {
      var rnd = Maths.PseudoRandom.CreateRandomEngine(Maths.Engine.Xoshiro256, 1);
      // ord is the order in which points are presented; each pass reshuffles it by sorting it
      // alongside fresh random keys.
      int[] ord = IntegerExtensionMethods.ArrayTo(0, data.Length);

      for (int i = 1; i <= iterations; i++)
      {
        token.ThrowIfCancellationRequested();

        // progress runs from 1/iterations up to exactly 1 on the last pass, shrinking both the
        // learning rate and the neighbourhood in KohonenNeuron.Move.
        var progress = i / (double)iterations;
        var nd = rnd.NextDoubles(ord.Length);
        Array.Sort(nd, ord);

        double error = 0;
        foreach (var o in ord)
        {
          error += KohonenMap<T>.FitIteration(map, data[o], progress);
        }

        // error sums the per-point values from FitIteration, so fitting stops early once a whole
        // pass totals at most tolerance.
        if (error <= tolerance)
        {
          break;
        }
      }
    }

    private static double FitIteration(KohonenNeuron[] neurons, PointN point, double progress)
    {
      var last = neurons.Last();

      var u = last.U;
      var v = last.V;
      // Half the sum of the largest grid coordinates, e.g. 15.5 + 15.5 = 31 for a 32 × 32 map;
      // GsDistance divides grid distances by it.
      var diagonal = 0.5 * u + 0.5 * v;

      double delta = 0;

      var winner = KohonenMap<T>.FindNearestNeuron(point, neurons);
      for (int i = 0; i < neurons.Length; i++)
      {
        neurons[i] = neurons[i].Move(point, winner, progress, diagonal, out double neuronError);
        delta += neuronError;
      }

      // Signed neuron errors are summed, divided by (width - 1) * (height - 1) and made positive;
      // sizes of at least two keep the divisor non-zero.
      return Math.Abs(delta / (u * v));
    }

    private static KohonenNeuron FindNearestNeuron(PointN locus, KohonenNeuron[] neurons)
    {
      KohonenNeuron winner = null;
      double min = double.MaxValue;

      for (int i = 0; i < neurons.Length; i++)
      {
        double d = locus.Quadrance(neurons[i].Point);
        // Strict comparison keeps the earliest neuron in array order when distances tie.
        if (d < min)
        {
          min = d;
          winner = neurons[i];
        }
      }

      return winner;
    }
  }
}
