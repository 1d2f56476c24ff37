/*
 * Sorts a list of numeric keys and reorders up to three fixed value lists, A, B and C, into the
 * same order. Each value list that holds data is sorted by SortList against its own copy of the
 * unsorted keys. Only after all of them are done are the keys themselves sorted and written to
 * output 0. Nothing is output when the keys are missing or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;

namespace MathComponents.ArrayComponents
{
    public class Component_SortList_OBSOLETE : Grasshopper.Kernel.GH_Component
    {
        public Component_SortList_OBSOLETE() : base("Sort List", "Sort", "Sort a list of numeric keys.", "Sets", "List")
        {
        }

        public override Grasshopper.Kernel.GH_Exposure Exposure
        {
            get { return Grasshopper.Kernel.GH_Exposure.hidden; }
        }

        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Keys", "K", "List of sortable keys", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddGenericParameter("Values A", "A", "Optional list to sort synchronously", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddGenericParameter("Values B", "B", "Optional list to sort synchronously", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddGenericParameter("Values C", "C", "Optional list to sort synchronously", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.Param(1).Optional = true;
            pManager.Param(2).Optional = true;
            pManager.Param(3).Optional = true;
        }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("List", "L", "Sorted keys", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddGenericParameter("Values A", "A", "Synchronous values in A", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddGenericParameter("Values B", "B", "Synchronous values in B", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddGenericParameter("Values C", "C", "Synchronous values in C", Grasshopper.Kernel.GH_ParamAccess.list);
        }

        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            var K = new List<double>();
            var A = new List<Grasshopper.Kernel.Types.IGH_Goo>();
            var B = new List<Grasshopper.Kernel.Types.IGH_Goo>();
            var C = new List<Grasshopper.Kernel.Types.IGH_Goo>();

            // Value inputs with no wired source have gap logic disabled for them on this solve.
            if (Params.Input[1].SourceCount == 0)
            {
                DA.DisableGapLogic(1);
            }
            if (Params.Input[2].SourceCount == 0)
            {
                DA.DisableGapLogic(2);
            }
            if (Params.Input[3].SourceCount == 0)
            {
                DA.DisableGapLogic(3);
            }

            if (DA.GetDataList(0, K) && K.Count != 0)
            {
                var keys = new double[K.Count - 1 + 1];
                for (int i = 0, loopTo = K.Count - 1; i <= loopTo; i++)
                    keys[i] = K[i];

                DA.GetDataList(1, A);
                DA.GetDataList(2, B);
                DA.GetDataList(3, C);
                // Empty value lists are treated as absent, which leaves their outputs unset.
                if (A.Count == 0)
                    A = null;
                if (B.Count == 0)
                    B = null;
                if (C.Count == 0)
                    C = null;

                if (A != null)
                {
                    SortList(DA, keys, A, 1);
                }

                if (B != null)
                {
                    SortList(DA, keys, B, 2);
                }

                if (C != null)
                {
                    SortList(DA, keys, C, 3);
                }

                // The keys must be sorted after the value lists, because SortList pairs values
                // with keys by their original order; sorting first would make SortList keep the
                // values in their input order.
                Array.Sort(keys);
                DA.SetDataList(0, keys);
            }
        }

        /// <summary>
        /// Sorts one value list by a copy of the keys, so the caller's key array keeps its original
        /// order for the next list. Example: keys {25, 1, 10} with values {L, XS, M} give {XS, M,
        /// L} on output param_index. On a length mismatch an error is raised and that output is
        /// left unset, while the other lists are still sorted.
        /// </summary>
        protected void SortList(Grasshopper.Kernel.IGH_DataAccess DA, double[] k, List<Grasshopper.Kernel.Types.IGH_Goo> s, int param_index)
        {
            if (k.Length != s.Count)
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, "Key and Value lists have different lengths, synchronous sorting is impossible");
                return;
            }

            var ka = new double[k.Length - 1 + 1];
            Array.Copy(k, ka, k.Length);
            var sa = s.ToArray();
            // Array.Sort with two arrays reorders sa exactly as it reorders ka.
            Array.Sort(ka, sa);

            var p = new List<Grasshopper.Kernel.Types.IGH_Goo>();
            p.AddRange(sa);
            DA.SetDataList(param_index, p);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return My.Resources.Resources.Sort_24x24; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{2B2628EA-3F43-4ce9-8435-9A045D54B5C6}"); }
        }

        protected override string HelpDescription
        {
            get
            {
                return Description + " In order for something to be sorted, it must first be comparable. Most types of data are not comparable, Numbers and Strings being pretty much the sole exceptions. If you want to sort other types of data, such as curves, you'll need to create a list of keys first.<BR><BR>\r\nLet's say we want to sort a list of curves by length. The first thing we need to do is create a new list of numbers which represents the length of each curve:<BR><BR>\r\nCurves = {<i>L, XS, M, XXL, S, XL</i>} <BR>\r\nLengths = {<i>25, 1, 10, 65, 3, 40</i>}<BR><BR>\r\nWe can now sort the numbers, while synchronously sorting the curves:<BR><BR>\r\nLengths = {<i>1, 3, 10, 25, 40, 65</i>}<BR>\r\nCurves = {<i>XS, S, M, L, XL, XXL</i>}";
            }
        }
    }
}
