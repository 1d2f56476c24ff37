/*
 * Sorts numeric keys and reorders a user-extendable set of value lists to match, through the older
 * variable-parameter interface. Each value input from index 1 on is sorted by SortList against a
 * copy of the unsorted keys, then the keys are sorted and written to output 0. ParametersModified
 * keeps one output per input, copying nicknames, names and descriptions across and adding or
 * removing trailing outputs. The attributes from Component_SortListAttributes_OBSOLETE also mirror
 * nicknames at layout time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace MathComponents.ArrayComponents
{
    public class Component_SortList_OBSOLETE2 : GH_Component, IGH_VarParamComponent
    {
        public Component_SortList_OBSOLETE2() : base("Sort List", "Sort", "Sort a list of numeric keys.", "Sets", "List")
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new Component_SortListAttributes_OBSOLETE(this);
        }

        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Keys", "K", "List of sortable keys", GH_ParamAccess.list);
            pManager.AddGenericParameter("Values A", "A", "Optional list of values to sort synchronously", GH_ParamAccess.list);
            pManager.Param(1).Optional = true;
        }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("List", "L", "Sorted keys", GH_ParamAccess.list);
            pManager.AddGenericParameter("Values A", "A", "Synchronous values in A", GH_ParamAccess.list);
            // The value output's nickname cannot be edited, since it is copied from its input.
            pManager.Param(1).MutableNickName = false;
        }

        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            var K = new List<GH_Number>();

            if (DA.GetDataList(0, K) && K.Count != 0)
            {
                var keys = new double[K.Count - 1 + 1];
                for (int i = 0, loopTo = K.Count - 1; i <= loopTo; i++)
                {
                    // Null keys become NaN; Array.Sort on doubles orders NaN before every number,
                    // so the values paired with them move to the front.
                    if (K[i] is null)
                    {
                        keys[i] = double.NaN;
                    }
                    else
                    {
                        keys[i] = K[i].Value;
                    }
                }

                // Each value input with data is sorted independently; empty inputs leave their
                // outputs unset.
                for (int i = 1, loopTo1 = Params.Input.Count - 1; i <= loopTo1; i++)
                {
                    var A = new List<IGH_Goo>();
                    DA.GetDataList(i, A);
                    if (A.Count > 0)
                    {
                        SortList(DA, keys, A, i);
                    }
                }

                // Keys are sorted only after every value list, since SortList needs them in their
                // original order.
                Array.Sort(keys);
                DA.SetDataList(0, keys);
            }
        }

        /// <summary>
        /// Copies the keys so that k stays unsorted for the next value list, then sorts the values
        /// in step with the copy. A length mismatch raises an error and leaves that output unset.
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
            Array.Sort(ka, sa);

            var p = new List<Grasshopper.Kernel.Types.IGH_Goo>();
            p.AddRange(sa);
            DA.SetDataList(param_index, p);
        }

        public override Grasshopper.Kernel.GH_Exposure Exposure
        {
            get { return Grasshopper.Kernel.GH_Exposure.hidden; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return My.Resources.Resources.Sort_24x24; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{CACB2C64-61B5-46db-825D-C61D5D09CC08}"); }
        }

        protected override string HelpDescription
        {
            get
            {
                return Description + " In order for something to be sorted, it must first be comparable. Most types of data are not comparable, Numbers and Strings being pretty much the sole exceptions. If you want to sort other types of data, such as curves, you'll need to create a list of keys first.<BR><BR>\r\nLet's say we want to sort a list of curves by length. The first thing we need to do is create a new list of numbers which represents the length of each curve:<BR><BR>\r\nCurves = {<i>L, XS, M, XXL, S, XL</i>} <BR>\r\nLengths = {<i>25, 1, 10, 65, 3, 40</i>}<BR><BR>\r\nWe can now sort the numbers, while synchronously sorting the curves:<BR><BR>\r\nLengths = {<i>1, 3, 10, 25, 40, 65</i>}<BR>\r\nCurves = {<i>XS, S, M, L, XL, XXL</i>}";
            }
        }

        public bool IsInputVariable
        {
            get { return true; }
        }

        public bool IsOutputVariable
        {
            get { return false; }
        }

        /// <summary>
        /// Only inputs after Keys may be added or removed; outputs follow them in
        /// ParametersModified.
        /// </summary>
        public bool IsVariableParam(Grasshopper.Kernel.GH_VarParamEventArgs e)
        {
            if (e.Side == GH_VarParamSide.Output)
            {
                return false;
            }
            else if (e.Index < 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

		/// <summary>
		/// Resets the fields every value input must have; the name is built from the current
		/// nickname, so call it after the nickname is set.
		/// </summary>
		private void FixParameterFields(IGH_Param param)
		{
			param.Optional = true;
			param.Access = GH_ParamAccess.list;
			param.Name = string.Format("Values {0}", param.NickName);
			param.Description = string.Format("Optional list of values to sort synchronously");
		}

        public IGH_Param ConstructVariable(GH_VarParamEventArgs e)
        {
            var param = new Grasshopper.Kernel.Parameters.Param_GenericObject();
			FixParameterFields(param);
			return param;
        }

        public void ManagerConstructed(GH_VarParamSide side, Grasshopper.GUI.GH_VariableParameterManager manager)
        {
            // New inputs take their nicknames from the letter pattern.
            manager.NameConstructor = new Grasshopper.Kernel.GH_StringPattern("ABCDEFGHIJKLMNOPQRSTUVWXYZ", 3);
        }

        /// <summary>
        /// Rebuilds the outputs to match the inputs after the user adds or removes value inputs.
        /// </summary>
        public void ParametersModified(GH_VarParamSide side)
        {
            if (side == GH_VarParamSide.Input)
            {
                bool emitted = false;

                // The snapshot taken before any change is handed to Params.Sync once the outputs
                // have been rebuilt.
                var sync_object = Params.EmitSyncObject();

                for (int i = 1, loopTo = Params.Input.Count - 1; i <= loopTo; i++)
                {
                    FixParameterFields(Params.Input[i]);

                    IGH_Param item = null;
                    // Existing outputs are reused by index; a missing one is appended and marks
                    // the parameters as changed.
                    if (i < Params.Output.Count)
                    {
                        item = Params.Output[i];
                    }
                    else
                    {
                        emitted = true;
                        item = new Grasshopper.Kernel.Parameters.Param_GenericObject();
                        Params.Output.Add(item);
                    }

                    item.NickName = Params.Input[i].NickName;
                    item.Name = string.Format("Values {0}", item.NickName);
                    item.Description = string.Format("Synchronous values in {0}", item.NickName);
                    item.MutableNickName = false;
                    item.Access = GH_ParamAccess.list;
				}

                // The number of surplus outputs is fixed when the loop starts, and they are
                // removed from the end. Example: two inputs and four outputs remove the last two.
                for (int i = 1, loopTo1 = Params.Output.Count - Params.Input.Count; i <= loopTo1; i++)
                {
                    emitted = true;
                    Params.Output.RemoveAt(Params.Output.Count - 1);
                }

                Params.Sync(sync_object);
                // Parameters-changed is raised only when outputs were added or removed, not when
                // only names changed.
                if (emitted)
                {
                    Params.OnParametersChanged();
                }
            }
        }
    }
}
