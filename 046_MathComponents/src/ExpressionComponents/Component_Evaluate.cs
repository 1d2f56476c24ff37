/*
 * A Grasshopper component that evaluates a text expression against a variable number of named
 * inputs, plus canvas attributes that open the expression editor on double-click. Input 0 is the
 * expression; every later input is a variable whose converted nickname becomes the variable name
 * in the expression. Parameter-change events keep names and descriptions in sync with nicknames
 * and expire the solution. Parsed symbol queues are cached per rewritten expression text and
 * reused across iterations and solutions. A validity flag computed on the first iteration gates
 * evaluation for the remaining iterations.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Expressions;

namespace MathComponents.ExpressionComponents
{
    /// <summary>
    /// Adds the editor behaviour, which applies only when the expression input has no wired source
    /// and the cursor is over the component body.
    /// </summary>
    public class Component_Evaluate_Attributes : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        public override void SetupTooltip(System.Drawing.PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            base.SetupTooltip(canvasPoint, e);

            if (m_innerBounds.Contains(canvasPoint))
            {
                if (Owner.Params.Input[0].SourceCount == 0) // Only if theres no input pipe
                    e.Description = "Double click to edit the expression";
            }

        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (m_innerBounds.Contains(e.CanvasLocation))
            {
                if (Owner.Params.Input[0].SourceCount == 0)
                {
                    // If input 0 is not an ExpressionParameter, the double-click falls through to
                    // the default response.
                    var expression = Owner.Params.Input[0] as ExpressionParameter;
                    if (expression is object)
                    {
                        expression.DisplayExpressionEditor();
                        return GH_ObjectResponse.Handled;
                    }
                }
            }

            return base.RespondToMouseDoubleClick(sender, e);
        }

        public Component_Evaluate_Attributes(Component_Evaluate owner) : base(owner)
        {
        }
    }

    public class Component_Evaluate : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Both nickname changes and other parameter changes route to the same handler, which
        /// filters on the event type.
        /// </summary>
        public Component_Evaluate() : base("Evaluate", "Eval", "Evaluate an expression with a flexible number of variables.", "Maths", "Script")
        {
            m_valid = true;
            m_cache = new SortedDictionary<string, Queue<GH_ParserSymbol>>();
            Params.ParameterNickNameChanged += ParamNameChanged;
            Params.ParameterChanged += ParamNameChanged;
        }

        public override void CreateAttributes()
        {
            m_attributes = new Component_Evaluate_Attributes(this);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return My.Resources.Resources.EvaluateExpression_24x24; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{CC2B626F-6EFF-4d08-9829-2877560693F4}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var param = new ExpressionParameter();
            var input1 = new VariantParameter();
            var input2 = new VariantParameter();
            pManager.AddParameter(param, "Expression", "E", "Expression to evaluate", GH_ParamAccess.item);
            pManager.AddParameter(input1, "x", "x", "", GH_ParamAccess.item);
            pManager.AddParameter(input2, "y", "y", "", GH_ParamAccess.item);
            VariableParameterMaintenance();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Result", "R", "Expression result", GH_ParamAccess.item);
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs can be added or removed anywhere except index 0, which keeps the expression
            // as the first input; the single output is fixed.
            if (side == GH_ParameterSide.Output)
                return false;

            if (index == 0)
                return false;

            return true;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output)
                return false;

            if (index == 0)
                return false;

            return true;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The unique-nickname helper picks a candidate from these letters that is not already
            // used by an input. With inputs x and y present, the new variable becomes z.
            var vars = "xyzuvwabcdefghklmnopqrst";
            var name = GH_ComponentParamServer.InventUniqueNickname(vars, Params.Input.Select(x => GH_Convert.ToVariableName(x.NickName)).ToArray());

            return new VariantParameter() { Name = name, NickName = name };
        }

        /// <summary>
        /// Removal needs no cleanup, because the variable list is re-read from Params on every
        /// solve.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// Every variable input is made optional, so an unwired variable is allowed and is later
        /// passed to the parser as an empty variant.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            var sum = Params.Input.Count - 1;
            for (var i = 1; i <= sum; i++)
            {
                var param = Params.Input[i];
                param.Optional = true;
                param.Access = GH_ParamAccess.item;
                param.Name = GH_Convert.ToVariableName(param.NickName);
                param.Description = string.Format("'{0}' value used to evaluate Expression", param.Name);
            }
        }

        private void ParamNameChanged(object sender, Grasshopper.Kernel.GH_ParamServerEventArgs e)
        {
            // The expression input and the output are ignored; only nickname and source changes on
            // variable inputs are handled.
            if (e.ParameterSide != GH_ParameterSide.Output && e.ParameterIndex != 0)
                if (e.OriginalArguments.Type == GH_ObjectEventType.NickName || e.OriginalArguments.Type == GH_ObjectEventType.Sources)
                {
                    var param = Params.Input[e.ParameterIndex];
                    param.Name = GH_Convert.ToVariableName(param.NickName);
                    param.Description = string.Format("'{0}' value used to evaluate Expression", param.Name);

                    if (e.OriginalArguments.Type == GH_ObjectEventType.Sources) // new param connection was made or modified, the variables might need to be updated
                    {
                        var document = OnPingDocument();
                        if (document is object)
                            document.ScheduleSolution(1000, delegate {
                                // A source change defers the expire through the document schedule
                                // by 1000 ms. A nickname change expires and recomputes
                                // immediately.
                                ExpireSolution(false);
                            });
                    }
                    else
                        ExpireSolution(true);
                }
        }

        /// <summary>
        /// Maps rewritten expression text to its parsed symbol queue. Entries are only ever added
        /// in this class, so the cache grows with each distinct expression text.
        /// </summary>
        private SortedDictionary<string, Queue<GH_ParserSymbol>> m_cache;
        /// <summary>
        /// Set only on iteration 0, so a bad variable name blocks every iteration of that solve.
        /// </summary>
        private bool m_valid;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Queue<GH_ParserSymbol> cached_queue;

            if (DA.Iteration == 0)
            {
                m_valid = true;
                var sum = Params.Input.Count - 1;
                for (var i = 1; i <= sum; i++)
                {
                    var nickname = GH_Convert.ToVariableName(Params.Input[i].NickName);
                    if (!GH_ExpressionParser.IsValidVariableName(nickname))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Parameter \"{0}\" has an invalid name. Only use alphanumeric characters and don\'t start with a number.", nickname));
                        m_valid = false;
                    }
                }
            }

            if (m_valid)
            {
                var expression = default(string);
                if (DA.GetData(0, ref expression))
                    if (expression is object && expression.Length > 0)
                    {
                        // The expression is rewritten before the cache lookup, so the cache key is
                        // the rewritten text and spelling variants that rewrite alike share one
                        // entry.
                        expression = GH_ExpressionSyntaxWriter.RewriteAll(expression);
                        if (expression.Length > 0)
                        {
                            var parser = OnPingDocument().CreateExpressionParser();
                            if (m_cache.ContainsKey(expression))
                            {
                                cached_queue = m_cache[expression];
                            }
                            else
                            {
                                // If symbol caching fails, the solve returns without setting the
                                // output or adding a message here.
                                if (!parser.CacheSymbols(expression))
                                    return;
                                cached_queue = parser.CachedSymbols();
                                m_cache.Add(expression, cached_queue);
                            }

                            if (cached_queue is null)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Parser symbol queue could not be constructed");
                                return;
                            }

                            try
                            {
                                var sum = Params.Input.Count - 1;
                                for (var i = 1; i <= sum; i++)
                                {
                                    // Variables are registered under the same converted nickname
                                    // used in the name check above, so the names match what the
                                    // expression refers to.
                                    var s = Params.Input[i].NickName;
                                    s = GH_Convert.ToVariableName(s);
                                    var t = default(GH_Variant);
                                    DA.GetData(i, ref t);
                                    if (t is null)
                                        t = new GH_Variant();
                                    parser.AddVariableEx(s, t);
                                }

                                // The cached queue is evaluated with the variables just added to
                                // this iteration's new parser.
                                var value = parser.Evaluate(cached_queue);
                                // A None result becomes a null output plus a warning listing the
                                // variable names, so the user can see which inputs were in play.
                                if (value.Type == GH_VariantType.None)
                                {
                                    var s = new List<string>();
                                    var sum2 = Params.Input.Count - 1;
                                    for (var i = 1; i <= sum2; i++)
                                        s.Add(GH_Convert.ToVariableName(Params.Input[i].NickName));
                                    DA.SetData(0, null);
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("Expression failed to return a value for: {0}", string.Join(", ", s.ToArray())));
                                }
                                else
                                {
                                    DA.SetData(0, value.ToGoo());
                                }
                            }
                            catch (Exception ex)
                            {
                                // The Visual Basic error state is set at the start of the handler
                                // and cleared at the end, bracketing the null output and the error
                                // message built from the exception text.
                                ProjectData.SetProjectError(ex);

                                var s = new List<string>();
                                var sum2 = Params.Input.Count - 1;
                                for (var i = 1; i <= sum2; i++)
                                    s.Add(GH_Convert.ToVariableName(Params.Input[i].NickName));
                                DA.SetData(0, null);
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Expression generated an error for ({0}): {1}", string.Join(", ", s.ToArray()), ex.Message));
                                ProjectData.ClearProjectError();
                            }
                        }
                    }
            }
        }
    }
}
