/*
 * Sorts points into groups by which side of each separator plane they lie on, giving each point a
 * name with one letter per plane. BeforeProcess runs before Process and matches the output access
 * to the points input: item input gives item outputs, and twig input gives tree outputs. Process
 * then either names a single point, or collects the non-null points of a twig into groups keyed by
 * name. For each group it emits one branch of points and one parallel branch of names.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace VectorComponents.Points
{
  /// <summary>
  /// Grasshopper component that groups points based on their signed distance to a series of planes.
  /// </summary>
  [global::GrasshopperIO.IoIdAttribute("00000000-B62C-41B2-8903-B76FEDA39B6E")]
  [global::Grasshopper2.AuthorAttribute("ObleDor")]
  public sealed class PointsBetweenPlanes : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PointsBetweenPlanes" /> class.
    /// </summary>
    public PointsBetweenPlanes()
      : base(new Nomen("Points Between Planes", "Group points based on their signed distances to a number of separator planes.",
        "Vector", "Point", 10, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads a new instance of the <see cref="PointsBetweenPlanes" /> component from the provided IO reader.
    /// </summary>
    /// <param name="reader">References a serialization reader object.</param>
    public PointsBetweenPlanes(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      // The default input is 100 random points spread over the cube from -5 to 5 on each axis, so
      // the grouping shows results as soon as the component is placed.
      var pts = new Point3d[100];
      var rnd = new Random();
      for (int i=0; i<pts.Length; i++)
        pts[i] = new Point3d(rnd.NextDouble(-5, 5), rnd.NextDouble(-5, 5), rnd.NextDouble(-5, 5));
      inputs.AddPoint("Points", "Pt", "Points to group.", access: Access.Twig).Set(pts);
      inputs.AddPlane("Planes", "Pl", "Separator planes", access: Access.Twig).Set(Plane.WorldXY);
      inputs[0].AccessVariability = AccessVariability.None;
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Tree with grouped points.");
      outputs.AddText("Group", "Gr", "Name of group for each point." + Environment.NewLine +
        "Group names consist of a sequence of 'A' or 'B' characters, one for each separator plane."
        + "'A' means the point is coincident with or above the respective plane, 'B' means the point is below the plane.");
    }

    /// <inheritdoc />
    protected override void BeforeProcess(Solution solution)
    {
      var input = Parameters.Input(0);
      // Twig input yields one branch per group, which needs tree outputs, while item input maps
      // one point to one name.
      if (input.Access == Access.Item)
      {
        (Parameters.Output(0) as AbstractParameter)?.OverrideAccess(Access.Item, false);
        (Parameters.Output(1) as AbstractParameter)?.OverrideAccess(Access.Item, false);
      }
      else if (input.Access == Access.Twig)
      {
        (Parameters.Output(0) as AbstractParameter)?.OverrideAccess(Access.Tree, false);
        (Parameters.Output(1) as AbstractParameter)?.OverrideAccess(Access.Tree, false);
      }
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetTwig(1, out Twig<Plane> tplanes);
      // Null planes are dropped and contribute no letter; invalid planes are kept and flagged so
      // they put 'X' at their position.
      var planes = tplanes.NonNullItems.ToArray();
      var valids = planes.Convert(p => p.IsValid);

      string GroupName(Point3d point)
      {
        // An invalid point gets 'X' for every plane, so its name has the same length as the other
        // names.
        if (!point.IsValid)
          return new string('X', planes.Length);

        var name = new char[planes.Length];
        for (int i=0; i<planes.Length; i++)
        {
          if (valids[i])
          {
            var d = planes[i].DistanceTo(point);
            // A distance of exactly zero counts as 'A'. For example, with WorldXY and an XY plane
            // moved to z=2, the point (0,0,1) has distances 1 and -1, so it gets "AB".
            name[i] = d < 0 ? 'B' : 'A';
          }
          else name[i] = 'X';
        }
        return new string(name);
      }

      if (access.AccessIn(0) == Access.Item)
      {
        access.GetPear(0, out Pear<Point3d> pt);
        access.SetPear(0, pt);
        // A null point stays null and gets a null group name rather than a name made of 'X'
        // letters.
        if (pt is null)
          access.SetItem(1, null);
        else access.SetItem(1, GroupName(pt.Item));
      }
      else if (access.AccessIn(0) == Access.Twig)
      {
        access.GetTwig(0, out Twig<Point3d> pts);
        // The SortedList keeps the groups ordered by name, which sets the branch order of both
        // output trees.
        var groups = new SortedList<string, List<Pear<Point3d>>>();
        // Null points are skipped here, so they appear in no group.
        foreach (var pt in pts.NonNullPears)
        {
          var group = GroupName(pt.Item);
          if (groups.TryGetValue(group, out var list))
            list.Add(pt);
          else groups.Add(group, new List<Pear<Point3d>>{pt});
        }

        var out_pts = new List<Twig<Point3d>>(groups.Count);
        var out_grp = new List<Twig<string>>(groups.Count);
        foreach (var kvp in groups)
        {
          out_pts.Add(Garden.TwigFromPears(kvp.Value));
          // The group name is repeated once per point, so each name branch has the same length as
          // its point branch.
          out_grp.Add(Garden.TwigFromPears(ArrayEx.Create(Garden.Pear(kvp.Key), kvp.Value.Count)));
        }

        access.SetTree(0, Garden.TreeFromTwigs(out_pts));
        access.SetTree(1, Garden.TreeFromTwigs(out_grp));
      }
    }
  }
}
