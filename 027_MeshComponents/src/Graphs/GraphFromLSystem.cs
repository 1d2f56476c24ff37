/*
 * Turns an L-System instruction string into a graph by walking a turtle across a plane. Each
 * character is mapped to an instruction, and after every step the current turtle state is replaced
 * by a new immutable LState. That state holds the plane position, heading, step and turn modifiers
 * and current node index. Line and Move append a node at the new position, and Line also appends
 * an edge from the previous node. Square brackets save and restore the state on a stack.
 * Round-bracket blocks such as (S*2) are parsed by ParseOperation and applied by ApplyOperation.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MeshComponents.Graphs
{
    [Author("ObleDor")]
    [IoId("00000000-6b65-4b2f-a157-89f51d800405")]
    public sealed class GraphFromLSystem : Component
    {
        public GraphFromLSystem() : base(new Nomen("Graph From L-System", "Create a graph out of an L-System string.", "Mesh", "Graph", 10, Rank.Normal))
        {
        }

        public GraphFromLSystem(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("L-System", "Ls", "L-System string containing instructions: L(ine), M(ove), +(turn left), -(turn right), etc.", Access.Item);
            // Turtle coordinates U and V are measured along this plane's X and Y axes, so the
            // start node sits at the plane's origin.
            inputs.AddPlane("Plane", "Pl", "L-System local coordinate plane.", Access.Item).Set(@Plane.WorldXY);
            // A field rather than one number, so each step's length is sampled from it at the
            // point where the turtle stands when the step begins.
            inputs.AddField("Length", "Ln", "Length of L-System edges.", new UiNumber(2, 1m, 0.1m, 100m));
            // Sampled in degrees at the turtle's position for every turn: + adds the value to the
            // heading and - subtracts it.
            inputs.AddField("Angle", "An", "Angle of L-System turns in degrees.", new UiNumber(1, 90m, 0.0m, 360.0m));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gr", "Graph representing the L-System edges.", Access.Item);
        }

        /// <summary>
        /// Reads one instruction string and walks it once from left to right to build one graph.
        /// Bracket and adjustment problems are reported, but they do not stop the walk.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string instructions);
            access.GetItem(1, out Plane plane);
            access.GetItem(2, out Field edge);
            access.GetItem(3, out Field angle);

            // Checked up front so an oversized string fails before any node lists grow.
            if (instructions.Length > 50_000_000)
            {
                access.AddError("Too many instructions.", "The number of characters in the instructions text is hard-limited to 50 million.");
                return;
            }

            // The start state is node 0 at (0,0) with a heading of 90 degrees, so the first step
            // runs along the plane's Y axis. Turn and step factors are 1, the step offset is 0,
            // there is no colour and the width is 1.
            var lstate = new LState(0, 0, 0, Angle.FromDegrees(90), 1, 1, 0, null, 1);
            // The local function reads the captured lstate each time it runs, so field samples use
            // the position before the current instruction changes it.
            Point3d CurrentLocation() => plane.PointAt(lstate.U, lstate.V);
            // Holds snapshots for [ and ]. Because LState is an immutable struct, a pushed entry
            // is not altered by later steps.
            var stack = new Stack<LState>();
            var nodes = new List<Node>();
            var metaNodes = new List<MetaData>();
            var edges = new List<Edge>();
            var metaEdges = new List<MetaData>();

            // Only the start node receives this display metadata (symbol o, size 2). Nodes added
            // in the loop get none, and metaEdges stays empty.
            metaNodes.Add(MetaData.Empty.Add(StandardNames.Display.Symbol, "o").Add(StandardNames.Display.Size, 2));
            // Node 0 is the plane origin, which matches the Node index of the start state.
            nodes.Add(new Node(plane.Origin));

            for (int i = 0; i < instructions.Length; i++)
            {
                // Polls the solution's cancellation token every 100 characters rather than on
                // every step. A cancel throws out of Process.
                if (i % 100 == 0)
                {
                    var solutionToken = access.Solution.Token;
                    solutionToken.ThrowIfCancellationRequested();
                }

                // Unrecognised characters map to Instruction.None, which has no case below, so
                // they are skipped.
                var instruction = ParseInstruction(instructions[i]);
                switch (instruction)
                {
                    case Instruction.Line:
                        {
                            // The previous state is kept so the new edge can join its node index
                            // to the node created by the move.
                            var prev = lstate;
                            // nodes.Count is passed as the new node's index because that node is
                            // added on the next line. For example, with three nodes already in the
                            // list the new one becomes index 3.
                            lstate = lstate.Move(edge.ScalarAt(CurrentLocation()), nodes.Count);
                            nodes.Add(new Node(plane.PointAt(lstate.U, lstate.V), 0));
                            edges.Add(new Edge(prev.Node, lstate.Node));
                        }
                        break;

                    case Instruction.Move:
                        // As with Line, a new node is added and becomes current, but no edge
                        // reaches it, so the next Line starts a disconnected branch from here.
                        lstate = lstate.Move(edge.ScalarAt(CurrentLocation()), nodes.Count);
                        nodes.Add(new Node(plane.PointAt(lstate.U, lstate.V), 0));
                        break;

                    case Instruction.MoveBack:
                        // Reverses the heading by 180 degrees without changing position or adding
                        // a node.
                        lstate = lstate.TurnBack();
                        break;

                    case Instruction.TurnLeft:
                        lstate = lstate.Turn(Angle.FromDegrees(angle.ScalarAt(CurrentLocation())));
                        break;

                    case Instruction.TurnRight:
                        // Negating the sampled angle turns the heading the other way from +. Any
                        // TurnFactor is applied inside Turn.
                        lstate = lstate.Turn(Angle.FromDegrees(-angle.ScalarAt(CurrentLocation())));
                        break;

                    case Instruction.PushState:
                        // Saves the whole state, including the current node index, so a later ]
                        // resumes drawing edges from this node.
                        stack.Push(lstate);
                        break;

                    case Instruction.PopState:
                        // An unmatched ] reports an error, leaves the state unchanged and lets the
                        // walk continue.
                        if (stack.Count > 0)
                        {
                            lstate = stack.Pop();
                        }
                        else // not-enough-pops error:
                        {
                            access.AddError("Invalid L-System instructions.", "An unmatched closing square bracket (i.e. pop-instruction) is encountered in the instruction string.");
                        }
                        break;

                    case Instruction.BeginAdjust:
                        // eoa is set to the index of the next ) whenever one exists, even when the
                        // operation fails to parse, as with (X*2) or (S=).
                        if (ParseOperation(instructions, i, out int eoa, out Operand operand, out Operator op, out string value))
                        {
                            lstate = ApplyOperation(lstate, operand, op, value, out string reason);
                            // ApplyOperation returns the old state unchanged whenever it sets a
                            // reason, so reporting it here is the only effect of a bad value.
                            if (!string.IsNullOrWhiteSpace(reason))
                            {
                                access.AddError("Invalid L-System instructions.", reason);
                            }
                        }
                        // Jumps the loop to the closing bracket so the block's characters are not
                        // read as turtle instructions and its ) raises no warning. Invalid blocks
                        // are therefore dropped without a message. With no ) ahead, eoa is -1, i
                        // stays put, and the rest of the string is read as ordinary instructions.
                        i = Math.Max(i, eoa);
                        break;

                    case Instruction.EndAdjust:
                        // Only reached for a ) that no ( consumed, since matched ones are skipped
                        // above.
                        access.AddWarning("Invalid L-System instructions.", "An unmatched closing round bracket (i.e. block-closure) is encountered in the instruction string.");
                        break;
                }
            }

            // The node and edge arrays are wrapped together with their metadata arrays into a
            // single graph.
            var graph = new Graph(new Nodes(nodes.ToArray(), metaNodes.ToArray()), new Edges(edges.ToArray(), metaEdges.ToArray()));
            access.SetItem(0, graph);
        }

        /// <summary>
        /// An immutable turtle state in which each modifier returns a copy with one or two fields
        /// replaced. Node is the graph index of the node at (U, V). A is the heading, measured from
        /// the plane's X axis toward its Y axis.
        /// </summary>
        readonly struct LState
        {
            public readonly int Node;
            public readonly double U;
            public readonly double V;
            public readonly Angle A;
            /// <summary>
            /// TurnFactor multiplies every sampled turn angle. StepFactor and StepOffset map a
            /// sampled length L to StepFactor*L + StepOffset.
            /// </summary>
            public readonly double TurnFactor;
            public readonly double StepFactor;
            public readonly double StepOffset;
            /// <summary>
            /// Colour may be null and Width nullable; null means unspecified, and ApplyOperation
            /// refuses arithmetic on them in that case.
            /// </summary>
            public readonly Colour Colour;
            public readonly double? Width;

            public LState(int node, double u, double v, Angle angle, double turnFactor, double stepFactor, double stepOffset, Colour colour, double? width)
            {
                Node = node;
                U = u;
                V = v;
                A = angle;
                TurnFactor = turnFactor;
                StepFactor = stepFactor;
                StepOffset = stepOffset;
                Colour = colour;
                Width = width;
            }

            /// <summary>
            /// Heading and all modifiers carry over to the new node. For example, with heading 90
            /// degrees, a sampled length of 1, a factor of 2 and an offset of 0.5, the step is 2.5
            /// along V.
            /// </summary>
            public LState Move(double length, int node)
            {
                length = StepFactor * length + StepOffset;
                return new LState(node, U + length * Math.Cos(A.Radians), V + length * Math.Sin(A.Radians), A, TurnFactor, StepFactor, StepOffset, Colour, Width);
            }

            /// <summary>
            /// Scales the requested turn by TurnFactor, skipping the multiply when it is exactly 1,
            /// then adds the result to the heading. For example, a +90 turn with factor 0.5 from
            /// heading 90 gives 135 degrees.
            /// </summary>
            public LState Turn(Angle angle)
            {
                if (TurnFactor != 1.0)
                    angle *= TurnFactor;
                angle += A;
                return new LState(Node, U, V, angle, TurnFactor, StepFactor, StepOffset, Colour, Width);
            }

            public LState TurnBack()
            {
                // Adds 180 degrees to the heading while position and node stay the same.
                return new LState(Node, U, V, A + Angle.FromDegrees(180), TurnFactor, StepFactor, StepOffset, Colour, Width);
            }

            /// <summary>
            /// Multiply variants compound onto the current value and Assign variants replace it;
            /// ApplyOperation picks between them by operator.
            /// </summary>
            public LState MultiplyTurnFactor(double factor)
            {
                return new LState(Node, U, V, A, TurnFactor * factor, StepFactor, StepOffset, Colour, Width);
            }

            public LState AssignTurnFactor(double factor)
            {
                return new LState(Node, U, V, A, factor, StepFactor, StepOffset, Colour, Width);
            }

            public LState MultiplyStepFactor(double factor)
            {
                return new LState(Node, U, V, A, TurnFactor, StepFactor * factor, StepOffset, Colour, Width);
            }

            public LState AssignStepFactor(double factor)
            {
                return new LState(Node, U, V, A, TurnFactor, factor, StepOffset, Colour, Width);
            }

            /// <summary>
            /// The offset accumulates, so (S+1)(S+1) adds 2 to every later step.
            /// </summary>
            public LState AddStepOffset(double offset)
            {
                return new LState(Node, U, V, A, TurnFactor, StepFactor, StepOffset + offset, Colour, Width);
            }

            public LState AssignStepOffset(double offset)
            {
                return new LState(Node, U, V, A, TurnFactor, StepFactor, offset, Colour, Width);
            }

            public LState AssignColour(Colour colour)
            {
                return new LState(Node, U, V, A, TurnFactor, StepFactor, StepOffset, colour, Width);
            }

            public LState AssignWidth(double? width)
            {
                return new LState(Node, U, V, A, TurnFactor, StepFactor, StepOffset, Colour, width);
            }

            public LState AssignRadius(double? radius)
            {
                return new LState(Node, U, V, A, TurnFactor, StepFactor, StepOffset, Colour, Width);
            }
        }

        /// <summary>
        /// One value per recognised turtle character, with None for anything else.
        /// </summary>
        enum Instruction
        {
            None,
            Line,
            Move,
            MoveBack,
            TurnLeft,
            TurnRight,
            PushState,
            PopState,
            BeginAdjust,
            EndAdjust
        }

        /// <summary>
        /// The setting targeted by a round-bracket block, chosen by its first character.
        /// </summary>
        enum Operand
        {
            None,
            Step,
            Angle,
            Colour,
            Width
        }

        /// <summary>
        /// The arithmetic of a round-bracket block, chosen by its second character.
        /// </summary>
        enum Operator
        {
            None,
            Add,
            Sub,
            Mul,
            Div,
            Set
        }

        static Instruction ParseInstruction(char code)
        {
            // Letters are upper-cased first, so l and L both draw a line; symbols pass through
            // unchanged.
            switch (char.ToUpperInvariant(code))
            {
                case 'L':
                    return Instruction.Line;

                case 'M':
                    return Instruction.Move;

                case 'U':
                    return Instruction.MoveBack;

                case '-':
                    return Instruction.TurnRight;

                case '+':
                    return Instruction.TurnLeft;

                case '[':
                    return Instruction.PushState;

                case ']':
                    return Instruction.PopState;

                case '(':
                    return Instruction.BeginAdjust;

                case ')':
                    return Instruction.EndAdjust;

                default:
                    return Instruction.None;
            }
        }

        static Operand ParseOperand(char operand)
        {
            // Maps S, A, C and W, in either case, to the setting they adjust.
            switch (char.ToUpperInvariant(operand))
            {
                case 'S':
                    return Operand.Step;

                case 'A':
                    return Operand.Angle;

                case 'C':
                    return Operand.Colour;

                case 'W':
                    return Operand.Width;

                default:
                    return Operand.None;
            }
        }

        static Operator ParseOperator(char op)
        {
            // Compared without case folding; only these five symbols are accepted.
            switch (op)
            {
                case '+':
                    return Operator.Add;

                case '-':
                    return Operator.Sub;

                case '*':
                    return Operator.Mul;

                case '/':
                    return Operator.Div;

                case '=':
                    return Operator.Set;

                default:
                    return Operator.None;
            }
        }

        /// <summary>
        /// Expects the fixed layout of an open bracket, operand, operator, value and close bracket.
        /// The operand sits at open+1, the operator at open+2, and the value runs from open+3 up to
        /// the first ) found, with no nesting considered.
        /// </summary>
        static bool ParseOperation(string text, int indexOfOpenBracket,
            out int indexOfClosingBracket, out Operand operand, out Operator @operator, out string value)
        {
            operand = Operand.None;
            @operator = Operator.None;
            indexOfClosingBracket = -1;
            value = string.Empty;

            for (int i = indexOfOpenBracket + 1; i < text.Length; i++)
            {
                if (text[i] == ')')
                {
                    indexOfClosingBracket = i;
                    break;
                }
            }

            // At least one value character is required. For (S*2) at index 10 the ) sits at 14,
            // exactly open+4, whereas (S*) would put it at 13 and be rejected. A missing ) leaves
            // -1, which is also rejected.
            if (indexOfClosingBracket < indexOfOpenBracket + 4)
                return false;

            operand = ParseOperand(text[indexOfOpenBracket + 1]);
            if (operand == Operand.None) return false;
            @operator = ParseOperator(text[indexOfOpenBracket + 2]);
            if (@operator == Operator.None) return false;

            // The value is trimmed, so (S* 2 ) yields 2.
            value = text.Substring(indexOfOpenBracket + 3, indexOfClosingBracket - indexOfOpenBracket - 3).Trim();
            return true;
        }

        /// <summary>
        /// On success this returns the changed state and leaves error null. On any failure it
        /// returns the input state untouched and sets error to a message for the caller.
        /// </summary>
        static LState ApplyOperation(LState state, Operand operand, Operator @operator, string value, out string error)
        {
            error = null;

            switch (operand)
            {
                // Add and Sub shift the offset, Mul and Div scale the factor, and Set replaces the
                // factor while clearing the offset. For example, (S=3) then (S+1) turns a sampled
                // length of 2 into 3*2+1 = 7.
                case Operand.Step:
                    if (TryParseDouble(value, out double step))
                    {
                        switch (@operator)
                        {
                            case Operator.Add: return state.AddStepOffset(step);
                            case Operator.Sub: return state.AddStepOffset(-step);
                            case Operator.Mul: return state.MultiplyStepFactor(step);
                            case Operator.Div: return state.MultiplyStepFactor(1.0 / step);
                            case Operator.Set: return state.AssignStepFactor(step).AssignStepOffset(0.0);
                            default:
                                error = string.Format("Unsupported operator used for step size operation: {0}", @operator);
                                return state;
                        }
                    }
                    else
                    {
                        error = "Value used in step size operation is not a valid number.";
                        return state;
                    }

                // Angle blocks only change TurnFactor, never the heading itself, so (A=0.5) halves
                // every later turn; Add and Sub are rejected.
                case Operand.Angle:
                    if (TryParseDouble(value, out double angle))
                    {
                        switch (@operator)
                        {
                            case Operator.Mul: return state.MultiplyTurnFactor(angle);
                            case Operator.Div: return state.MultiplyTurnFactor(1.0 / angle);
                            case Operator.Set: return state.AssignTurnFactor(angle);
                            default:
                                error = string.Format("Unsupported operator used for angle operation: {0}", @operator);
                                return state;
                        }
                    }
                    else
                    {
                        error = "Value used in angle operation is not a valid number.";
                        return state;
                    }

                case Operand.Colour:
                    // Set either clears the colour with none, compared without case, or parses the
                    // value with the Grasshopper colour interpreter.
                    if (@operator == Operator.Set)
                    {
                        if (string.Equals(value, "none", StringComparison.OrdinalIgnoreCase))
                            return state.AssignColour(null);
                        var result = Grasshopper2.Parsing.Interpret.Colour(Fragments.Create(value));
                        if (result.Success)
                            return state.AssignColour(result.Value);
                        else
                        {
                            error = "Unrecognised colour assignment: " + value;
                            return state;
                        }
                    }
                    else
                    {
                        // The start state has no colour, so colour arithmetic fails until a
                        // (C=...) assignment runs.
                        if (state.Colour is null)
                        {
                            error = "The colour of a state cannot be modified while it is unspecified.";
                            return state;
                        }
                        if (!TryParseDouble(value, out double factor))
                        {
                            error = "Value used in colour operation is not a valid number: " + value;
                            return state;
                        }
                        switch (@operator)
                        {
                            case Operator.Mul:
                                return state.AssignColour(state.Colour * factor);
                            case Operator.Div:
                                return state.AssignColour(state.Colour / factor);
                            default:
                                error = string.Format("Unrecognised colour operator: {0}", @operator);
                                return state;
                        }
                    }

                // Width starts at 1, so arithmetic works at once. (W=none) makes it unspecified
                // and blocks further arithmetic until the next assignment.
                case Operand.Width:
                    {
                        if (@operator == Operator.Set)
                        {
                            if (string.Equals(value, "none", StringComparison.OrdinalIgnoreCase))
                                return state.AssignWidth(null);
                            if (TryParseDouble(value, out double width))
                                return state.AssignWidth(width);
                            else
                            {
                                error = "Unrecognised width assignment: " + value;
                                return state;
                            }
                        }
                        else
                        {
                            if (state.Width is null)
                            {
                                error = "The width of a state cannot be modified while it is unspecified.";
                                return state;
                            }
                            if (!TryParseDouble(value, out double factor))
                            {
                                error = "Value used in width operation is not a valid number: " + value;
                                return state;
                            }
                            var current = state.Width.Value;
                            switch (@operator)
                            {
                                case Operator.Add: return state.AssignWidth(current + factor);
                                case Operator.Sub: return state.AssignWidth(current - factor);
                                case Operator.Mul: return state.AssignWidth(current * factor);
                                case Operator.Div: return state.AssignWidth(current / factor);
                                default:
                                    error = string.Format("Unrecognised width operator: {0}", @operator);
                                    return state;
                            }
                        }
                    }

                default:
                    error = string.Format("Unrecognised operand: {0}", operand);
                    return state;
            }
        }

        /// <summary>
        /// Uses the invariant culture, so the decimal separator is a period whatever the system
        /// locale. NumberStyles.Float allows a sign, an exponent and surrounding spaces, but not
        /// thousands separators.
        /// </summary>
        internal static bool TryParseDouble(string text, out double number) { return double.TryParse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out number); }
    }
}
