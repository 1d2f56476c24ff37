/*
 * Four Grasshopper components for working with numeric domains. One splits a two-dimensional
 * domain into its four limits. Two others divide a one- or two-dimensional domain into equal
 * sub-domains. The last searches a list of domains for one that holds a number and reports the
 * nearest domain when none does. Each component reads its inputs through the data access object,
 * checks validity in nested guards, and sets no output when any guard fails.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace MathComponents.DomainComponents
{
    /// <summary>
    /// Outputs the raw U0, U1, V0 and V1 values in stored order. For a reversed domain such as U =
    /// 5 to 2, U min is therefore 5.
    /// </summary>
    public class Component_Deconstruct2DInterval_Numeric : GH_Component
    {
        public Component_Deconstruct2DInterval_Numeric() : base("Deconstruct Domain²", "DeDom2Num", "Deconstruct a two-dimensional domain into four numbers", "Maths", "Domain")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddInterval2DParameter("Domain", "I", "Base domain", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("U min", "U0", "Lower limit of domain in {u} direction", GH_ParamAccess.item);
            pManager.AddNumberParameter("U max", "U1", "Upper limit of domain in {u} direction", GH_ParamAccess.item);
            pManager.AddNumberParameter("V min", "V0", "Lower limit of domain in {v} direction", GH_ParamAccess.item);
            pManager.AddNumberParameter("V max", "V1", "Upper limit of domain in {v} direction", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var domain = default(GH_Interval2D);

            // An invalid domain leaves all four outputs unset rather than writing zeros.
            if (DA.GetData(0, ref domain))
                if (domain.IsValid)
                {
                    DA.SetData(0, new GH_Number(domain.Value.U0));
                    DA.SetData(1, new GH_Number(domain.Value.U1));
                    DA.SetData(2, new GH_Number(domain.Value.V0));
                    DA.SetData(3, new GH_Number(domain.Value.V1));
                }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary | GH_Exposure.obscure; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return My.Resources.Resources.Decompose2DIntervalNumeric_24x24; }
        }

        /// <summary>
        /// The GUID identifies this component type in saved Grasshopper documents, so it must stay
        /// constant for existing files to load.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{47C30F9D-B685-4d4d-9B20-5B60E48D5AF8}"); }
        }
    }

    public class Component_DivideInterval : GH_Component
    {
        public Component_DivideInterval() : base("Divide Domain", "Div", "Divide a domain into equal segments.", "Maths", "Domain")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntervalParameter("Domain", "I", "Base domain", GH_ParamAccess.item, new Interval(0.0, 1.0));
            pManager.AddIntegerParameter("Count", "C", "Number of segments", GH_ParamAccess.item, 10);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntervalParameter("Segments", "S", "Division segments", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var domain = default(Interval);
            var count = default(int);

            if (DA.GetData(0, ref domain))
                if (DA.GetData(1, ref count))
                    if (domain.IsValid)
                        if (count >= 1)
                        {
                            var sum = count;
                            var seg = new List<GH_Interval>();

                            // Segment j runs from the normalised parameter (j-1)/count to j/count.
                            // For domain 0 to 10 with count 4, this gives 0–2.5, 2.5–5, 5–7.5 and
                            // 7.5–10.
                            for (var j = 1; j <= sum; j++)
                            {
                                var t = (j - 1) / (double) count;
                                var tt = j / (double) count;

                                // ParameterAt maps the normalised value onto the domain, so a
                                // reversed domain such as 10 to 0 yields segments that are
                                // reversed as well (10–7.5 first).
                                var t1 = domain.ParameterAt(t);
                                var t0 = domain.ParameterAt(tt);

                                seg.Add(new GH_Interval(new Interval(t1, t0)));
                            }

                            DA.SetDataList(0, seg);
                        }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary | GH_Exposure.obscure; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return My.Resources.Resources.DivideInterval_24x24; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{75EF4190-91A2-42d9-A245-32A7162B0384}"); }
        }
    }

    public class Component_Divide2DInterval : GH_Component
    {
        public Component_Divide2DInterval() : base("Divide Domain²", "Divide", "Divides a two-dimensional domain into equal segments.", "Maths", "Domain")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddInterval2DParameter("Domain", "I", "Base domain", GH_ParamAccess.item);
            pManager.AddIntegerParameter("U Count", "U", "Number of segments in {u} direction", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("V Count", "V", "Number of segments in {v} direction", GH_ParamAccess.item, 10);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddInterval2DParameter("Segments", "S", "Individual segments", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var domain = default(UVInterval);
            var count_u = -1;
            var count_v = -1;

            if (DA.GetData(0, ref domain))
                if (DA.GetData(1, ref count_u))
                    if (DA.GetData(2, ref count_v))
                        if (domain.IsValid)
                            if (!(count_u < 1 | count_v < 1))
                            {
                                var grp = new List<UVInterval>();

                                var sum_u = count_u;
                                // U is the outer loop and V the inner one, so the list is U-major
                                // and item (j-1)*count_v + (k-1) holds U segment j and V segment
                                // k. With U=2 and V=3, index 3 is U segment 2 with V segment 1.
                                for (var j = 1; j <= sum_u; j++)
                                {
                                    var u = (j - 1) / (double) count_u;
                                    var uu = j / (double) count_u;

                                    // Each U segment is computed once and paired with every V
                                    // segment in the inner loop.
                                    var u1 = domain.U.ParameterAt(u);
                                    var u0 = domain.U.ParameterAt(uu);
                                    var sum_v = count_v;

                                    for (var k = 1; k <= sum_v; k++)
                                    {
                                        var v = (k - 1) / (double) count_v;
                                        var vv = k / (double) count_v;

                                        var v1 = domain.V.ParameterAt(v);
                                        var v0 = domain.V.ParameterAt(vv);
                                        grp.Add(new UVInterval(new Interval(u1, u0), new Interval(v1, v0)));
                                    }
                                }

                                DA.SetDataList(0, grp);
                            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary | GH_Exposure.obscure; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return My.Resources.Resources.Divide2DInterval_24x24; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{75AC008B-1BC2-4edd-B967-667D628B9D24}"); }
        }
    }

    public class Component_FindDomain : GH_Component
    {
        public Component_FindDomain() : base("Find Domain", "FDom", "Find the first domain that contains a specific value", "Maths", "Domain")
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return My.Resources.Resources.FindInterval_24x24; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary | GH_Exposure.obscure; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{0B5C7FAD-0473-41aa-BF52-D7A861DCAA29}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntervalParameter("Domains", "D", "Collection of domains to search", GH_ParamAccess.list);
            pManager.AddNumberParameter("Number", "N", "Number to test", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Strict", "S", "Strict comparison, if true then the value must be on the interior of a domain", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Index", "I", "Index of first domain that includes the specified value", GH_ParamAccess.item);
            // When a containing domain is found, Neighbour repeats that index. Otherwise it is the
            // domain with the smallest gap to the number.
            pManager.AddIntegerParameter("Neighbour", "N", "Index of domain that is closest to the specified value", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var list = new List<Interval>();
            var number = double.NaN;
            var strict = false;

            if (DA.GetDataList(0, list))
                if (DA.GetData(1, ref number))
                    if (DA.GetData(2, ref strict))
                        if (list.Count > 0)
                        {
                            // NaN or infinite input reports -1 on both outputs instead of
                            // searching.
                            if (!RhinoMath.IsValidDouble(number))
                            {
                                DA.SetData(0, -1);
                                DA.SetData(1, -1);
                                return;
                            }

                            var dist = double.MaxValue;
                            var best = -1;

                            var sum = list.Count - 1;
                            // Domains are tested in list order and the first match wins, even if
                            // later domains also contain the number.
                            for (var i = 0; i <= sum; i++)
                            {
                                // With strict set, a value on a boundary is not included. For
                                // number 1 and domain 0–1 the test fails, and the gap computed
                                // below is 1 - 1 = 0.
                                if (list[i].IncludesParameter(number, strict))
                                {
                                    DA.SetData(0, i);
                                    DA.SetData(1, i);
                                    return;
                                }

                                // The gap is measured to the nearer end using Min and Max, so
                                // reversed domains work too. Numbers past the upper end give
                                // number - Max; numbers at or below Min give Min - number.
                                var d = 0.0;
                                if (number <= list[i].Min)
                                    d = list[i].Min - number;
                                else
                                    d = number - list[i].Max;

                                // A strict less-than keeps the earlier domain on ties. For number
                                // 3 with domains 0–1 and 5–6, both gaps are 2, and Neighbour is 0.
                                if (d < dist)
                                {
                                    dist = d;
                                    best = i;
                                }
                            }

                            DA.SetData(0, -1);
                            DA.SetData(1, best);
                        }
        }
    }
}
