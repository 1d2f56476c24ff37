/*
 * Compiles cost expressions once and evaluates them for every edge and node of a graph, producing
 * the arrays a routing component can walk. Evaluate first parses the variable declarations into
 * Binding objects. It then compiles the edge and node code and checks every name they use against
 * the built-ins and the declarations. A single Context is pointed at each element in turn with
 * SetEdge or SetNode and answers the expression's lookups through Resolve, while it tallies
 * failures, negative results and missing or non-numeric meta values. After the whole pass, these
 * tallies decide whether Evaluate returns null with an error or returns the costs, possibly with
 * warnings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Expressions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Graphs;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    /// <summary>
    /// Turns the edge cost, node cost and variable texts of the routing components
    /// into plain cost arrays, one per edge direction and one per node.
    ///
    /// Declared variables read their values from each element's meta data,
    /// 'length', 'run', 'rise', 'grade' and 'inf' are built in per edge, and 'inf' alone per node.
    /// </summary>
    internal sealed class RouteCosts
    {
        /// <summary>
        /// Used when the edge cost text is blank, and doubles as the 'length' case label in
        /// Context.Resolve.
        /// </summary>
        internal const string DefaultEdgeCost = "length";
        /// <summary>
        /// Used when the node cost text is blank, making nodes free to pass.
        /// </summary>
        internal const string DefaultNodeCost = "0";

        /// <summary>
        /// Private, so instances only come from Evaluate after every check has passed.
        /// </summary>
        private RouteCosts(double[] edgeCosts, double[] reverseCosts, double[] nodeCosts)
        {
            EdgeCosts = edgeCosts;
            ReverseCosts = reverseCosts;
            NodeCosts = nodeCosts;
        }

        /// <summary>
        /// One cost per edge walked from A to B, in edge order.
        /// </summary>
        public double[] EdgeCosts { get; }
        /// <summary>
        /// Cost per edge walked from B to A. It is null when the edge code uses neither 'rise' nor
        /// 'grade', and NaN at one-way edges.
        /// </summary>
        public double[] ReverseCosts { get; }
        /// <summary>
        /// One cost per node, in node order.
        /// </summary>
        public double[] NodeCosts { get; }

        /// <summary>
        /// One flag per element, set where the value is not a finite number.
        /// </summary>
        public static bool[] NonFinite(double[] values)
        {
            // For example, {1, NaN, inf} gives {false, true, true}.
            var patterns = new bool[values.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                patterns[i] = double.IsNaN(values[i]) || double.IsInfinity(values[i]);
            }
            return patterns;
        }

        /// <summary>
        /// Presets worth offering on an edge cost parameter. Some of them need a declared variable,
        /// which their description mentions.
        /// </summary>
        public static void AddEdgePresets(TextParameter parameter)
        {
            // Every preset except the last two uses only built-in names, so it compiles with no
            // declarations. The last two report an Unknown Variable error until 'speed' (and
            // 'wait') are declared.
            parameter.Presets.Add("Distance", "Length of each edge.", DefaultEdgeCost);
            parameter.Presets.Add("Fewest Edges", "Every edge costs the same, so the route with the fewest edges wins.", "1");
            parameter.Presets.Add("Plan Distance", "Length of each edge ignoring height differences.", "run");
            parameter.Presets.Add("Total Climb", "Height gained, descending is free.", "max(rise, 0)");
            parameter.Presets.Add("Steepness Penalty", "Length, made more expensive on steep edges in either direction.", "length * (1 + 10 * abs(grade))");
            parameter.Presets.Add("Hiking Time", "Tobler's hiking function, fastest on a slight descent. Hours if lengths are in kilometres.", "length / (6 * exp(-3.5 * abs(grade + 0.05)))");
            parameter.Presets.Add("Step-free Access", "Length, with edges steeper than 1:12 made impassable.", "abs(grade) > 1.0 / 12 ? inf : length");
            parameter.Presets.Add("Travel Time", "Length divided by speed. Requires a 'speed' variable.", "length / speed");
            parameter.Presets.Add("Time Plus Waits", "Travel time plus waiting. Requires 'speed' and 'wait' variables.", "length / speed + wait");
        }

        public static void AddNodePresets(TextParameter parameter)
        {
            // The second preset needs a declared 'wait', otherwise Compile reports it as neither
            // declared nor built in.
            parameter.Presets.Add("Free", "Passing through nodes costs nothing.", "0");
            parameter.Presets.Add("Wait", "Passing through a node costs its waiting time. Requires a 'wait' variable.", "wait");
        }

        /// <summary>
        /// One variable per declared name, each naming a meta value and optionally the value to
        /// fall back on:
        /// <code>
        /// speed = meta:speed ?? 1.2
        /// wait = meta:wait ?? 0
        /// </code>
        /// </summary>
        private sealed class Binding
        {
            /// <summary>
            /// The name the expression uses; IsIdentifier checks it and TryParseBindings keeps it
            /// unique.
            /// </summary>
            public string Name;
            public MetaName Meta;
            /// <summary>
            /// Kept separate from Fallback so that an explicit fallback of 0 differs from having
            /// none.
            /// </summary>
            public bool HasFallback;
            public double Fallback;
        }

        /// <summary>
        /// TryParseBindings also checks declarations against this edge list, so none of these five
        /// names can be declared, even for use in node code.
        /// </summary>
        private static readonly string[] EdgeBuiltIns = new[] { "length", "run", "rise", "grade", "inf" };
        /// <summary>
        /// Node costs only know 'inf'; Compile rejects the geometric names in node code.
        /// </summary>
        private static readonly string[] NodeBuiltIns = new[] { "inf" };

        /// <summary>
        /// Each input item may hold several declarations, one per line. Blank lines are skipped,
        /// and the first bad line stops parsing with its message in error. Names compare ordinally,
        /// so 'Speed' and 'speed' are two different variables.
        /// </summary>
        private static bool TryParseBindings(IEnumerable<string> items, out Dictionary<string, Binding> bindings, out string error)
        {
            bindings = new Dictionary<string, Binding>(StringComparer.Ordinal);
            error = null;
            foreach (string item in items)
            {
                // RemoveEmptyEntries drops the empty piece between the carriage return and line
                // feed of a two-character line break; whitespace-only lines are caught after Trim.
                foreach (string raw in item.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string line = raw.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    if (!TryParseBinding(line, out Binding binding, out error))
                    {
                        return false;
                    }
                    if (EdgeBuiltIns.Contains(binding.Name))
                    {
                        error = "The variable '" + binding.Name + "' is built in and cannot be declared.";
                        return false;
                    }
                    if (bindings.ContainsKey(binding.Name))
                    {
                        error = "The variable '" + binding.Name + "' is declared more than once.";
                        return false;
                    }
                    bindings.Add(binding.Name, binding);
                }
            }
            return true;
        }

        /// <summary>
        /// Splits at the first '='. For example, 'speed = meta:speed ?? 1.2' gives the name
        /// 'speed', the meta text 'meta:speed' and the rest '?? 1.2', whose fallback parses to 1.2.
        /// </summary>
        private static bool TryParseBinding(string line, out Binding binding, out string error)
        {
            binding = null;
            int equals = line.IndexOf('=');
            if (equals < 0)
            {
                error = "The variable declaration '" + line + "' has no '='.";
                return false;
            }
            string name = line.Substring(0, equals).Trim();
            if (!IsIdentifier(name))
            {
                error = "'" + name + "' is not a valid variable name. Use letters, digits and underscores, starting with a letter.";
                return false;
            }

            string right = line.Substring(equals + 1).Trim();
            string meta;
            string rest;
            // Quotes let the meta name contain '??', which the unquoted branch would split on; for
            // example, 'w = "a ?? b" ?? 0' keeps 'a ?? b' whole.
            if (right.StartsWith("\""))
            {
                int close = right.IndexOf('"', 1);
                if (close < 0)
                {
                    error = "The meta name for '" + name + "' has no closing quote.";
                    return false;
                }
                meta = right.Substring(1, close - 1);
                rest = right.Substring(close + 1).Trim();
            }
            else
            {
                // Without quotes, everything up to the first '??' is the meta name, so rest is
                // either empty or begins with '??'. The prefix check below can therefore only fail
                // for text after a closing quote.
                int qq = right.IndexOf("??", StringComparison.Ordinal);
                meta = qq < 0 ? right : right.Substring(0, qq).Trim();
                rest = qq < 0 ? string.Empty : right.Substring(qq).Trim();
            }

            // A malformed meta name is reported with the parser's own message appended.
            Result<MetaName> parsed = MetaName.TryParse(meta);
            if (!parsed.Success)
            {
                error = "The meta name for '" + name + "' is invalid. " + parsed.Error;
                return false;
            }

            binding = new Binding { Name = name, Meta = parsed.Value };

            // The fallback after the '??' word: ... ?? 1.4  or  ... ?? inf
            if (rest.Length == 0)
            {
                error = null;
                return true;
            }
            if (!rest.StartsWith("??", StringComparison.Ordinal))
            {
                error = "Unexpected text '" + rest + "' after the meta name for '" + name + "'.";
                return false;
            }
            // For example, 'x = m ??' leaves an empty fallback, which TryParse rejects, so a '??'
            // with nothing after it is an error.
            string fallback = rest.Substring(2).Trim();
            // 'inf' is matched as a word before number parsing. The invariant culture makes '.'
            // the decimal separator, so '1,5' fails.
            if (string.Equals(fallback, "inf", StringComparison.Ordinal))
            {
                binding.Fallback = double.PositiveInfinity;
            }
            else if (!double.TryParse(fallback, NumberStyles.Float, CultureInfo.InvariantCulture, out binding.Fallback))
            {
                error = "The fallback value '" + fallback + "' for '" + name + "' is not a number.";
                return false;
            }
            binding.HasFallback = true;
            error = null;
            return true;
        }

        /// <summary>
        /// The first character must be a letter (any Unicode letter, via char.IsLetter) or an
        /// underscore, and the rest letters, digits or underscores; empty text fails.
        /// </summary>
        private static bool IsIdentifier(string text)
        {
            if (string.IsNullOrEmpty(text) || (!char.IsLetter(text[0]) && text[0] != '_'))
            {
                return false;
            }
            for (int i = 1; i < text.Length; ++i)
            {
                if (!char.IsLetterOrDigit(text[i]) && text[i] != '_')
                {
                    return false;
                }
            }
            return true;
        }

        public static RouteCosts Evaluate(IDataAccess access, Graph graph, IEnumerable<string> variables, string edgeCode, string nodeCode)
        {
            // A null variables input counts as no declarations.
            if (!TryParseBindings(variables ?? Enumerable.Empty<string>(), out var bindings, out string error))
            {
                access.AddError("Invalid Variable", error);
                return null;
            }

            if (string.IsNullOrWhiteSpace(edgeCode))
            {
                edgeCode = DefaultEdgeCost;
            }
            if (string.IsNullOrWhiteSpace(nodeCode))
            {
                nodeCode = DefaultNodeCost;
            }

            // Both texts are compiled before either result is checked, so errors in the edge code
            // and the node code are reported together.
            var edgeExpression = Compile(access, "Edge Cost", edgeCode, EdgeBuiltIns, bindings);
            var nodeExpression = Compile(access, "Node Cost", nodeCode, NodeBuiltIns, bindings);
            if (edgeExpression == null || nodeExpression == null)
            {
                return null;
            }

            // rise and grade depend on which way the edge is being walked; length, run, the
            // variables and 'inf' do not, so the two directions can share one evaluation.
            bool directional = edgeExpression.Undeclareds.Any(
                n => n == "rise" || n == "grade");

            // One Context is shared by every element. SetEdge or SetNode must run before each
            // Evaluate, since Resolve reads whichever element was set last.
            var context = new Context(bindings);
            // Resolve ignores path and item, so each name resolves the same way anywhere in the
            // expression.
            var resolver = Resolver.Empty.Append(context.Resolve);

            var edgeCosts = new double[graph.Edges.Count];
            // When the code uses neither rise nor grade, ReverseCosts stays null, since those
            // costs would equal the forward ones.
            var reverseCosts = directional ? new double[graph.Edges.Count] : null;
            for (int i = 0; i < edgeCosts.Length; ++i)
            {
                var edge = graph.Edges[i];
                var from = graph.Nodes[edge.A].Location;
                var to = graph.Nodes[edge.B].Location;
                var meta = graph.Edges.Attributes(edge.Attributes);
                context.SetEdge(meta, from, to);
                edgeCosts[i] = context.Evaluate(edgeExpression, resolver);
                if (reverseCosts != null)
                {
                    // One-way edges never get walked the other way.
                    if (edge.Bidirectional)
                    {
                        // Swapping from and to flips the sign of rise and grade but leaves length
                        // and run unchanged; for example, rise 1 over run 5 gives grade 0.2
                        // forward and -0.2 back.
                        context.SetEdge(meta, to, from);
                        reverseCosts[i] = context.Evaluate(edgeExpression, resolver);
                    }
                    else
                    {
                        // NaN marks the direction as unusable, and is not counted as negative,
                        // since NaN < 0 is false.
                        reverseCosts[i] = double.NaN;
                    }
                }
            }

            var nodeCosts = new double[graph.Nodes.Count];
            for (int i = 0; i < nodeCosts.Length; ++i)
            {
                // SetNode leaves the values of the last edge in place, but Compile keeps node code
                // from reading them.
                context.SetNode(graph.Nodes.Attributes(graph.Nodes[i].Attributes));
                nodeCosts[i] = context.Evaluate(nodeExpression, resolver);
            }

            // These checks run after the whole pass, so the counts cover every element. Failures
            // are reported ahead of negatives, and missing or non-numeric meta data only warns
            // while the costs are still returned.
            if (context.Failures > 0)
            {
                access.AddError("Cost Evaluation Failed", context.Failures + " cost evaluation(s) failed. First problem: " + context.FirstFailure);
                return null;
            }
            if (context.Negatives > 0)
            {
                access.AddError("Negative Costs", context.Negatives + " element(s) have a negative cost. Costs must be zero or larger.");
                return null;
            }
            if (context.Missing > 0)
            {
                access.AddWarning("Missing Meta Data", context.Missing + " element(s) lack a meta value for a variable without a fallback, they are impassable.");
            }
            if (context.NonNumeric > 0)
            {
                access.AddWarning("Non-numeric Meta Data", context.NonNumeric + " element(s) have a non-numeric meta value for a variable. Fallbacks were used where available, otherwise they are impassable.");
            }
            return new RouteCosts(edgeCosts, reverseCosts, nodeCosts);
        }

        /// <summary>
        /// Accepts every undeclared name that is a built-in for this element kind or a declared
        /// variable. The first other name reports one error and returns null; for example, node
        /// code 'length' is told it only exists for edges.
        /// </summary>
        private static Expression Compile(IDataAccess access, string label, string code, string[] builtIns, Dictionary<string, Binding> bindings)
        {
            var expression = Expression.TryCreate(code, out string error);
            if (expression == null)
            {
                access.AddError("Invalid " + label, error);
                return null;
            }
            foreach (string name in expression.Undeclareds)
            {
                if (builtIns.Contains(name) || bindings.ContainsKey(name))
                {
                    continue;
                }
                if (EdgeBuiltIns.Contains(name))
                {
                    access.AddError("Unknown Variable", label + " uses '" + name + "', which only exists for edges.");
                }
                else
                {
                    access.AddError("Unknown Variable", label + " uses '" + name + "', which is neither declared nor built in.");
                }
                return null;
            }
            return expression;
        }

        /// <summary>
        /// Holds the one element being evaluated and answers the expression's variable lookups.
        /// </summary>
        private sealed class Context
        {
            private readonly Dictionary<string, Binding> _bindings;
            private MetaData _meta;
            /// <summary>
            /// Values for the current edge, set by SetEdge and read by Resolve.
            /// </summary>
            private double _length;
            private double _run;
            private double _rise;
            private double _grade;
            /// <summary>
            /// Per-evaluation flags raised by Lookup and reset at the start of Evaluate, so each
            /// element is counted at most once per warning.
            /// </summary>
            private bool _missing;
            private bool _nonNumeric;

            public Context(Dictionary<string, Binding> bindings)
            {
                _bindings = bindings;
            }

            /// <summary>
            /// Element counts accumulated over every Evaluate call on this context.
            /// </summary>
            public int Missing { get; private set; }
            public int NonNumeric { get; private set; }
            public int Negatives { get; private set; }
            public int Failures { get; private set; }
            public string FirstFailure { get; private set; }

            /// <summary>
            /// For example, from (0,0,0) to (3,4,1) gives length √26 ≈ 5.10, run 5, rise 1 and
            /// grade 0.2.
            /// </summary>
            public void SetEdge(MetaData meta, Point3d from, Point3d to)
            {
                _meta = meta;
                var delta = to - from;
                _length = delta.Length;
                _run = Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);
                _rise = delta.Z;
                if (_run > 0)
                {
                    _grade = _rise / _run;
                }
                else
                {
                    // A vertical edge has infinite grade, signed by its rise; coincident endpoints
                    // get grade 0 instead of the NaN that 0/0 would give.
                    _grade = _rise > 0 ? double.PositiveInfinity
                          : _rise < 0 ? double.NegativeInfinity
                          : 0;
                }
            }

            public void SetNode(MetaData meta)
            {
                _meta = meta;
            }

            public double Evaluate(Expression expression, Resolver resolver)
            {
                _missing = false;
                _nonNumeric = false;
                double value;
                try
                {
                    value = ToDouble(expression.Evaluate(resolver));
                }
                catch (Exception ex)
                {
                    ++Failures;
                    if (Failures == 1)
                    {
                        // Only the first message is kept for the summary error.
                        FirstFailure = ex.Message;
                    }
                    return double.NaN;
                }

                if (_missing)
                {
                    ++Missing;
                }
                if (_nonNumeric)
                {
                    ++NonNumeric;
                }
                // Negative numbers and -∞ count here, while NaN from a missing value does not.
                if (value < 0)
                {
                    ++Negatives;
                }
                return value;
            }

            /// <summary>
            /// Built-in names are checked first, so a declaration could not shadow them even
            /// without the check in TryParseBindings. Any other unknown name returns false, which
            /// Compile has already ruled out.
            /// </summary>
            public bool Resolve(string name, int path, int item, out object value)
            {
                switch (name)
                {
                    case DefaultEdgeCost:
                        value = _length;
                        return true;
                    case "run":
                        value = _run;
                        return true;
                    case "rise":
                        value = _rise;
                        return true;
                    case "grade":
                        value = _grade;
                        return true;
                    case "inf":
                        value = double.PositiveInfinity;
                        return true;
                }
                if (_bindings.TryGetValue(name, out Binding binding))
                {
                    value = Lookup(binding);
                    return true;
                }
                value = null;
                return false;
            }

            /// <summary>
            /// The order is: numeric meta value, then fallback, then NaN. A value stored under the
            /// name but not readable as a number sets the non-numeric flag before falling back;
            /// with no fallback, missing is flagged only if non-numeric isn't already set for this
            /// element.
            /// </summary>
            private double Lookup(Binding binding)
            {
                // Null meta data is handled like an absent value.
                if (_meta != null)
                {
                    if (_meta.Get(binding.Meta, out double number))
                    {
                        return number;
                    }
                    if (_meta.ContainsName(binding.Meta))
                    {
                        _nonNumeric = true;
                    }
                }
                if (binding.HasFallback)
                {
                    return binding.Fallback;
                }
                if (!_nonNumeric)
                {
                    _missing = true;
                }
                return double.NaN;
            }

            /// <summary>
            /// Booleans become 1 or 0, so a comparison can serve as a cost. Null or any other type
            /// throws, which Evaluate counts as a failure.
            /// </summary>
            private static double ToDouble(object result)
            {
                switch (result)
                {
                    case double d:
                        return d;
                    case float f:
                        return f;
                    case int i:
                        return i;
                    case long l:
                        return l;
                    case BigInteger bi:
                        return (double)bi;
                    case bool b:
                        return b ? 1 : 0;
                    case null:
                        throw new InvalidOperationException("The cost expression returned nothing.");
                    default:
                        throw new InvalidOperationException("The cost expression returned a " + result.GetType().Name + " instead of a number.");
                }
            }
        }
    }
}
