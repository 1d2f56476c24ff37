/*
 * Sorts a list of numeric keys and reorders any number of value lists into the same order as the
 * keys. Before each solve, BeforeSolveInstance decides whether any value input holds data.
 * SolveResults then sorts the keys and, when asked, a parallel permutation of original positions,
 * which SolveInstance uses to pick each value. Value inputs can be added or removed by the user,
 * and each one is paired with the output at the same index. ParamObjectChanged,
 * VariableParameterMaintenance and RepairParameterMatching keep the counts, names and nicknames of
 * those pairs in step, while index 0, the keys, is never variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Microsoft.VisualBasic.CompilerServices;

namespace MathComponents.ArrayComponents
{
    public class Component_SortList : GH_Component, IGH_VariableParameterComponent
    {
        public Component_SortList() : base("Sort List", "Sort", "Sort a list of numeric keys.", "Sets", "List")
        {
            // Nickname edits on either side are routed to ParamObjectChanged so the paired
            // parameter on the other side follows.
            Params.ParameterChanged += new GH_ComponentParamServer.ParameterChangedEventHandler(ParamObjectChanged);
        }

		protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Keys", "K", "List of sortable keys", GH_ParamAccess.list);

            pManager.AddGenericParameter("Values A", "A", "Optional list of values to sort synchronously", GH_ParamAccess.list);
            // Value inputs are optional, so the keys can be sorted alone.
            pManager.Param(1).Optional = true;
        }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Keys", "K", "Sorted keys", GH_ParamAccess.list);
            pManager.AddGenericParameter("Values A", "A", "Synchronous values in A", GH_ParamAccess.list);
        }
        /// <summary>
        /// Reads the keys from input 0 and wraps them for sorting, asking for an index permutation
        /// only when Indexed was set for this solve.
        /// </summary>
        private SolveResults NewUnsolvedResults(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            var K = new List<GH_Number>();
            if (!DA.GetDataList(0, K))
            {
                return default;
            }

            return new SolveResults(K, this.Indexed);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Only value inputs holding data, local or from a connected source, make
            // SolveResults build an index permutation. Otherwise just the keys are sorted.
            Indexed = Params.Input.Skip(1).Any(x => x.DataType >= Grasshopper.Kernel.GH_ParamData.local);
        }

        /// <summary>
        /// Sorts the keys once and then applies the same permutation to every value input, writing
        /// each result to the output at the same index.
        /// </summary>
        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            var values = NewUnsolvedResults(DA);
            values.Solve();

            var K = new List<GH_Number>(values.Keys.Length);
            K.AddRange(values.Keys.Select(x => new GH_Number(x)));

            DA.SetDataList(0, K);

            // Output i is filled from input i; this relies on RepairParameterMatching having kept
            // both sides the same length.
            for (int i = 1, loopTo = Params.Output.Count - 1; i <= loopTo; i++)
            {
                var B = new List<IGH_Goo>();
                DA.GetDataList(i, B);
                // An unused value input yields a null output rather than an error.
                if (B.Count == 0)
                {
                    DA.SetDataList(i, null);
                }
                else if (values.Keys.Length != B.Count)
                {
                    // lists are not the same length.
                    AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, "Key and Value lists have different lengths, synchronous sorting is impossible");
                    DA.SetDataList(i, null);
                }
                else
                {
                    // Index[j] is the original position of the j-th smallest key. Example: keys
                    // {25, 1, 10} sort to {1, 10, 25} with Index {1, 2, 0}, so values {L, XS, M}
                    // become {XS, M, L}.
                    var p = new List<IGH_Goo>(B.Count);
                    for (int j = 0, loopTo1 = B.Count - 1; j <= loopTo1; j++)
                        p.Add(B[values.Index[j]]);
                    DA.SetDataList(i, p);
                }
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return My.Resources.Resources.Sort_24x24; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{6F93D366-919F-4dda-A35E-BA03DD62799B}"); }
        }

        protected override string HelpDescription
        {
            get
            {
                return Description + " In order for something to be sorted, it must first be comparable. Most types of data are not comparable, Numbers and Strings being pretty much the sole exceptions. If you want to sort other types of data, such as curves, you'll need to create a list of keys first.<BR><BR>\r\nLet's say we want to sort a list of curves by length. The first thing we need to do is create a new list of numbers which represents the length of each curve:<BR><BR>\r\nCurves = {<i>L, XS, M, XXL, S, XL</i>} <BR>\r\nLengths = {<i>25, 1, 10, 65, 3, 40</i>}<BR><BR>\r\nWe can now sort the numbers, while synchronously sorting the curves:<BR><BR>\r\nLengths = {<i>1, 3, 10, 25, 40, 65</i>}<BR>\r\nCurves = {<i>XS, S, M, L, XL, XXL</i>}";
            }
        }

        /// <summary>
        /// Set in BeforeSolveInstance and read by NewUnsolvedResults; false means no permutation is
        /// built and SolveResults sorts only the keys.
        /// </summary>
        private bool Indexed;

        /// <summary>
        /// Mirrors a nickname edit from one side onto the paired parameter on the other side; the
        /// counts are repaired first so the same index exists on both sides.
        /// </summary>
        private void ParamObjectChanged(object sender, Grasshopper.Kernel.GH_ParamServerEventArgs e)
        {
            switch (e.OriginalArguments.Type)
            {
                case Grasshopper.Kernel.GH_ObjectEventType.NickName:
                    {
                        if (e.ParameterIndex == 0)
                        {
                            // cannot change nickname of Keys
                            break;
                        }

                        RepairParameterMatching();
                        switch (e.ParameterSide)
                        {
                            case Grasshopper.Kernel.GH_ParameterSide.Input:
                                {
                                    Params.Output[e.ParameterIndex].NickName = Params.Input[e.ParameterIndex].NickName;
                                    break;
                                }

                            case Grasshopper.Kernel.GH_ParameterSide.Output:
                                {
                                    Params.Input[e.ParameterIndex].NickName = Params.Output[e.ParameterIndex].NickName;
                                    break;
                                }
                        }

                        break;
                    }
                // Once a nickname is accepted, the names and descriptions derived from it are
                // rebuilt as well.
                case Grasshopper.Kernel.GH_ObjectEventType.NickNameAccepted:
                    {
                        if (e.ParameterIndex != 0)
                        {
                            RepairParameterMatching();
                            switch (e.ParameterSide)
                            {
                                case Grasshopper.Kernel.GH_ParameterSide.Input:
                                    {
                                        Params.Output[e.ParameterIndex].NickName = Params.Input[e.ParameterIndex].NickName;
                                        break;
                                    }

                                case Grasshopper.Kernel.GH_ParameterSide.Output:
                                    {
                                        Params.Input[e.ParameterIndex].NickName = Params.Output[e.ParameterIndex].NickName;
                                        break;
                                    }
                            }

                            VariableParameterMaintenance();
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Inputs may be inserted anywhere after Keys; outputs are never inserted directly, because
        /// CreateParameter adds one alongside each new input.
        /// </summary>
        public bool CanInsertParameter(Grasshopper.Kernel.GH_ParameterSide side, int index)
        {
            if (side == Grasshopper.Kernel.GH_ParameterSide.Output)
            {
                return false;
            }
            else if (index == 0)
            {
                // cannot insert before Keys
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Keys plus one value input is the minimum: with two or fewer inputs nothing may be
        /// removed.
        /// </summary>
        public bool CanRemoveParameter(Grasshopper.Kernel.GH_ParameterSide side, int index)
        {
            if (side == Grasshopper.Kernel.GH_ParameterSide.Output)
            {
                return false;
            }
            else if (Params.Input.Count <= 2)
            {
                return false;
            }
            else if (index == 0)
            {
                // cannot remove Keys
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Inserting a value input also registers a generic output at the same index so the pairs
        /// stay aligned. The returned input has an empty nickname, which
        /// VariableParameterMaintenance later replaces with a letter not yet used by another input.
        /// </summary>
        public Grasshopper.Kernel.IGH_Param CreateParameter(Grasshopper.Kernel.GH_ParameterSide side, int index)
        {
            var parameter = new Grasshopper.Kernel.Parameters.Param_GenericObject();
            Params.RegisterOutputParam(parameter, index);
            return new Grasshopper.Kernel.Parameters.Param_GenericObject() { NickName = string.Empty };
        }

        /// <summary>
        /// Removing a value input removes the output at the same index, keeping the pairs aligned.
        /// </summary>
        public bool DestroyParameter(Grasshopper.Kernel.GH_ParameterSide side, int index)
        {
            Params.UnregisterOutputParameter(Params.Output[index]);
            return true;
        }

        /// <summary>
        /// Normalises every value input, giving an empty nickname an unused letter and naming it
        /// "Values" plus that nickname, then copies name and nickname onto the paired output.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            for (int i = 1, loopTo = Params.Input.Count - 1; i <= loopTo; i++)
            {
                var param = Params.Input[i];
                if (Operators.CompareString(param.NickName, string.Empty, false) == 0)
                {
                    param.NickName = GH_ComponentParamServer.InventUniqueNickname("ABCDEFGHIJKLMNOPQRSTUVWXYZ", Params.Input);
                }

                param.Name = string.Format("Values {0}", param.NickName);
                param.Description = "Optional list of values to sort synchronously";
                param.Access = GH_ParamAccess.list;
                param.Optional = true;
            }

            // Calls back into RepairParameterMatching only when counts differ; that method calls
            // this one again only after equalising them, so the two recurse at most one round.
            if (Params.Output.Count != Params.Input.Count)
            {
                RepairParameterMatching();
            }

            for (int i = 1, loopTo1 = Params.Input.Count - 1; i <= loopTo1; i++)
            {
                Params.Output[i].Name = Params.Input[i].Name;
                Params.Output[i].NickName = Params.Input[i].NickName;
                Params.Output[i].Description = string.Format("Synchronous values in {0}", Params.Output[i].NickName);
                Params.Output[i].Access = GH_ParamAccess.list;
            }
        }

		/// <summary>
		/// Adds generic outputs, or removes the last outputs, until the output count equals the
		/// input count, then reruns maintenance so the outputs take their names from the inputs.
		/// Example: three inputs and two outputs add one output; three inputs and five outputs
		/// remove the last two.
		/// </summary>
		private void RepairParameterMatching()
		{
			if (Params.Output.Count != Params.Input.Count)
			{
				while (true)
				{
					if (Params.Output.Count == Params.Input.Count)
					{
						break;
					}

					if (Params.Output.Count < Params.Input.Count)
					{
                        Params.RegisterOutputParam(new Grasshopper.Kernel.Parameters.Param_GenericObject());
					}
					else
					{
						Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
					}
				}
				VariableParameterMaintenance();
			}
		}
        /// <summary>
        /// Holds the keys as doubles and an optional permutation of their original positions; Solve
        /// sorts both in place.
        /// </summary>
        private struct SolveResults
        {
            public double[] Keys;
            public int[] Index;

            public SolveResults(List<GH_Number> numbers, bool indexed)
            {
                Keys = System.Array.Empty<double>();
                Index = System.Array.Empty<int>();

                if (numbers is object)
                {
                    // Null key entries become 0, so they sort as zero rather than failing.
                    Keys = numbers.Select(x => x is object ? x.Value : 0d).ToArray();
                    if (indexed)
                    {
                        // Starts as the identity permutation 0, 1, 2, ... with one entry per key.
                        Index = new int[Keys.Count() - 1 + 1];
                        for (int i = 0, loopTo = Index.Length - 1; i <= loopTo; i++)
                            Index[i] = i;
                    }
                }
            }

            internal void Solve()
            {
                // An empty Index means either no permutation was requested or there are no keys;
                // in both cases only the keys are sorted.
                if (Index.Length > 0)
                {
                    // Array.Sort with a second array moves each Index entry together with its key,
                    // which records where every sorted key came from.
                    Array.Sort(Keys, Index);
                }
                else
                {
                    Array.Sort(Keys);
                }
            }
        }
    }
}
