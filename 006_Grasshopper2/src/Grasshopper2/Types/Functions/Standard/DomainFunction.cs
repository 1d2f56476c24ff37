/*
 * Restricts a base function to a set of intervals, returning F's value inside the combined region
 * and NaN outside it. The constructor folds the intervals into one Region1, which Y, Poles and
 * Holes consult. Domains keeps the raw intervals for the editor, and Store writes both the
 * intervals and the region. Holes merges the gaps outside the region with F's own holes.
 */
using System;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

using GrasshopperIO;

using Rhino.Geometry;


namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-D1E5-4583-83A7-43B60345745D")]
public sealed class DomainFunction : FunctionF<Function>
  {
  //***************************************************************************
  public DomainFunction()
    : this(new ConstantFunction(), new Rhino.Geometry.Interval(0.0,1.0))
    { }

  //***************************************************************************
  public DomainFunction(Function f,params Rhino.Geometry.Interval[] domains)
    : base(_nomen,f)
    {
    // A null or empty list becomes an empty array, which gives the empty region.
    if(domains.IsNullOrEmpty()) domains = Array.Empty<Rhino.Geometry.Interval>();
    Domains = domains.Duplicate();

    if(Domains.Length==0)
      Region = Region1.Empty;
    else
      {
      // The first interval seeds the region, and each later interval is combined into it with the
      // + operator.
      Region = new Region1(Domains[0].Min,Domains[0].Max);
      for(int i=1;i<Domains.Length;i++)
        Region = Region+new Region1(Domains[i].Min,Domains[i].Max);
      }
    }

  //***************************************************************************
  public DomainFunction(IReader reader)
    : base(reader)
    {
    // Data without a "DomainCount" entry reads as zero intervals. The region is read as stored
    // rather than rebuilt from the intervals.
    Domains = new Rhino.Geometry.Interval[reader.HasItem("DomainCount") ? reader.Integer32("DomainCount") : 0];
    for(int i=0;i<Domains.Length;i++)
      Domains[i] = reader.Interval(new Name("Domain",i));
    Region = reader.Storable<Region1>("Region");
    }

  //***************************************************************************
  public override void Store(IWriter writer)
    {
    writer.Integer32("DomainCount",Domains.Length);
    for(int i=0;i<Domains.Length;i++)
      writer.Interval(new Name("Domain",i),Domains[i]);
    writer.Storable("Region",Region);
    // The base data is written after this type's own entries.
    base.Store(writer);
    }

  //***************************************************************************
  static readonly Nomen _nomen = new("Domain","Limit the valid domain of a function.",chapter:"Operators",section:"Limits",4,Rank.Obscure);

  //***************************************************************************
  public override FunctionUi Ui => new DomainFunctionUi(this);

  //***************************************************************************
  protected override Function EmitDerivative() => new DomainFunctionDerivative(this);

  //***************************************************************************
  internal Rhino.Geometry.Interval[] Domains { get; }

  //***************************************************************************
  public Region1 Region { get; }

  //***************************************************************************
  public override double Y(double x)
    {
    if(Region.Contains(x,true))
      return F.Y(x);
    return double.NaN;
    }

  //***************************************************************************
  public override Pole[] Poles(double x0,double x1)
    {
    // A null result from F passes through as null. Poles outside the region and null entries are
    // dropped, and null is returned when none remain.
    var inner = F.Poles(x0,x1);
    if(inner==null) return null;
    var result = new System.Collections.Generic.List<Pole>(inner.Length);
    foreach(var p in inner)
      {
      if(p is null) continue;
      if(Region.Contains(p.Location,true))
        result.Add(p);
      }
    return result.Count==0 ? null : result.ToArray();
    }

  //***************************************************************************
  public override Rhino.Geometry.Interval[] Holes(double x0,double x1)
    {
    // Subtracting the region from the query range leaves the parts outside the domain; Min/Max
    // make a reversed range work. E.g. range 0..10 with region [2,5] gives holes [0,2] and [5,10].
    var hole = new Region1(Math.Min(x0,x1),Math.Max(x0,x1))-Region;
    var intrvs = new Rhino.Geometry.Interval[hole.IntervalCount];
    for(int i = 0; i<intrvs.Length; i++)
      {
      hole.IntervalBoundaries(i,out double t0,out double t1);
      intrvs[i] = new(t0,t1);
      }
    // Consider holes in underlying function.
    return Topology.MergeHoles(intrvs,F.Holes(x0,x1));
    }
  }
