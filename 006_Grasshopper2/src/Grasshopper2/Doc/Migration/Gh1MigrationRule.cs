/*
 * Maps a Grasshopper 1 component onto a Grasshopper 2 component by parameter index. The fluent
 * methods record input and output pairs, fixed values, expressions, angle conversions and relays,
 * and nothing is checked until Migrate runs. Migrate validates every index against both components
 * before moving any Grasshopper 1 wiring. It then transfers plainly mapped parameters and applies
 * values, sorting, visibility and expressions. It returns the bare Grasshopper 2 component when no
 * relay, aide or angle conversion is needed. Otherwise it returns a MultiObjectWrapper that holds
 * the component under the id "main" together with the relays, fan-outs, aides and angle components
 * wired around it.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;

namespace Grasshopper2.Doc.Migration;

public sealed class Gh1MigrationRule : IMigrateComponent
{
    /// <summary>
    /// Builds a rule whose parameters map one to one by position, so inputs 0..inputs-1 map to the
    /// same indices. A negative count is clamped to zero; for example, Identity(a, b, -1, 2) maps
    /// no inputs and maps outputs 0→0 and 1→1.
    /// </summary>
    public static Gh1MigrationRule Identity(string gh1Id, string gh2Id, int inputs, int outputs)
    {
        var ins = new (int Gh1, int Gh2)[Math.Max(0, inputs)];
        for (int i = 0; i < ins.Length; i++) ins[i] = (i, i);
        var outs = new (int Gh1, int Gh2)[Math.Max(0, outputs)];
        for (int i = 0; i < outs.Length; i++) outs[i] = (i, i);
        return new Gh1MigrationRule(gh1Id, gh2Id, ins, outs);
    }

    /// <summary>
    /// Fixed values for Grasshopper 2 inputs. Each index is only range-checked inside Migrate.
    /// </summary>
    readonly List<(int Gh2Input, object[] Values)> _values = new List<(int, object[])>();
    /// <summary>
    /// Grasshopper 1 inputs that may be discarded even when wired; they are consulted only by the
    /// connected-input check in Migrate.
    /// </summary>
    readonly List<int> _droppable = new List<int>();

    /// <summary>
    /// Plain index pairs that drive most of Migrate: the validation, relay selection and the
    /// TransferInputs call.
    /// </summary>
    readonly (int Gh1Input, int Gh2Input)[] _inputs;
    readonly (int Gh1Output, int Gh2Output)[] _outputs;
    readonly Dictionary<int, Func<IParameter>> _inputRelays = new Dictionary<int, Func<IParameter>>();
    readonly Dictionary<int, Func<IParameter>> _outputRelays = new Dictionary<int, Func<IParameter>>();
    /// <summary>
    /// Keyed by Grasshopper 1 output index. Each entry holds the aide's component id and the pairs
    /// of Grasshopper 1 input and aide input that the aide also needs to receive.
    /// </summary>
    readonly Dictionary<int, (Guid Aide, (int Gh1Input, int Gh2Input)[] Feeds)> _outputAides = new Dictionary<int, (Guid, (int, int)[])>();
    readonly List<(int Gh1, int Gh2)> _angleInputs = new List<(int, int)>();
    readonly List<(int Gh1, int Gh2)> _angleOutputs = new List<(int, int)>();
    readonly Dictionary<int, string> _expressions = new Dictionary<int, string>();
    readonly Dictionary<int, string> _outputExpressions = new Dictionary<int, string>();
    /// <summary>
    /// Sorting, showing and hiding are applied in that order, so an output passed to both
    /// HidingOutput and ShowingOutput ends up shown.
    /// </summary>
    readonly List<int> _sortedOutputs = new List<int>();
    readonly List<int> _shownOutputs = new List<int>();
    readonly List<int> _hiddenOutputs = new List<int>();

    public Gh1MigrationRule(
        string gh1Id,
        string gh2Id,
        (int Gh1Input, int Gh2Input)[] inputs,
        (int Gh1Output, int Gh2Output)[] outputs)
    {
        // new Guid(string) throws on null or malformed text, so a bad id fails when the rule is
        // built rather than during migration.
        Grasshopper1Id = new Guid(gh1Id);
        Grasshopper2Id = new Guid(gh2Id);
        // Null mappings become empty arrays, so the loops in Migrate never need a null check.
        _inputs = inputs ?? Array.Empty<(int, int)>();
        _outputs = outputs ?? Array.Empty<(int, int)>();
    }

    /// <summary>
    /// Populates an input that has no Grasshopper 1 counterpart.
    /// </summary>
    public Gh1MigrationRule WithValue(int gh2Input, params object[] values)
    {
        // A null params array becomes empty. The gh2Input index is validated only when Migrate
        // runs.
        _values.Add((gh2Input, values ?? Array.Empty<object>()));
        return this;
    }

    /// <summary>
    /// Allows a Grasshopper 1 input without a Grasshopper 2 equivalent to be
    /// dropped even when it is connected.
    /// </summary>
    public Gh1MigrationRule Dropping(int gh1Input)
    {
        // The index is not validated here; an index outside the component's inputs simply never
        // matches.
        _droppable.Add(gh1Input);
        return this;
    }

    /// <summary>
    /// Wires a connected Grasshopper 1 input through the parameter built by
    /// <paramref name="relay"/>, for input whose data Grasshopper 2 cannot
    /// represent.
    /// </summary>
    public Gh1MigrationRule ViaInput(int gh1Input, Func<IParameter> relay)
    {
        // A second call for the same input replaces the earlier relay. The relay is used only when
        // gh1Input also appears in the input pairs and is in use.
        _inputRelays[gh1Input] = relay ?? throw new ArgumentNullException(nameof(relay));
        return this;
    }

    /// <summary>
    /// Passes a connected Grasshopper 1 output through the parameter built by
    /// <paramref name="relay"/>, for output whose data Grasshopper 2 cannot
    /// carry on its own.
    /// </summary>
    public Gh1MigrationRule ViaOutput(int gh1Output, Func<IParameter> relay)
    {
        _outputRelays[gh1Output] = relay ?? throw new ArgumentNullException(nameof(relay));
        return this;
    }

    /// <summary>
    /// Passes a connected Grasshopper 1 output through an aide, for output whose
    /// data Grasshopper 2 cannot carry on its own. Each feed names a Grasshopper 1
    /// input and the aide input it also supplies.
    /// </summary>
    public Gh1MigrationRule ViaOutput(int gh1Output, Guid aide, params (int Gh1Input, int Gh2Input)[] feeds)
    {
        // The entry is consulted only when gh1Output also appears in the output pairs and has
        // targets. A later call for the same output replaces the earlier aide.
        _outputAides[gh1Output] = (aide, feeds ?? Array.Empty<(int, int)>());
        return this;
    }

    /// <summary>
    /// Marks the pair as mapped for the connected-input check. Migrate converts a wired input
    /// through an angle component, or converts its stored number into an angle.
    /// </summary>
    public Gh1MigrationRule AngleInput(int gh1Input, int gh2Input)
    {
        _angleInputs.Add((gh1Input, gh2Input));
        return this;
    }

    /// <summary>
    /// Marks the pair as mapped for the connected-output check. Migrate wraps a wired output in an
    /// angle decomposition and transfers an unwired one directly.
    /// </summary>
    public Gh1MigrationRule AngleOutput(int gh1Output, int gh2Output)
    {
        _angleOutputs.Add((gh1Output, gh2Output));
        return this;
    }

    /// <summary>
    /// Assigns an expression to a Grasshopper 2 input. Any existing expression
    /// takes the place of the variable <c>x</c> in the new one.
    /// </summary>
    public Gh1MigrationRule WithExpression(int gh2Input, string expression)
    {
        if (string.IsNullOrWhiteSpace(expression))
            throw new ArgumentException("An expression is required.", nameof(expression));
        // Blank or whitespace expressions are rejected. A second expression for the same input
        // overwrites the first.
        _expressions[gh2Input] = expression;
        return this;
    }

    /// <summary>
    /// Assigns an expression to a Grasshopper 2 output. Any existing expression
    /// has its variable <c>x</c> replaced by the new one.
    /// </summary>
    public Gh1MigrationRule WithOutputExpression(int gh2Output, string expression)
    {
        if (string.IsNullOrWhiteSpace(expression))
            throw new ArgumentException("An expression is required.", nameof(expression));
        _outputExpressions[gh2Output] = expression;
        return this;
    }

    /// <summary>
    /// Sorts the tree a Grasshopper 2 output yields and shows the output.
    /// </summary>
    public Gh1MigrationRule WithSortedOutput(int gh2Output)
    {
        // Out-of-range indices are skipped silently in Migrate rather than raising an error.
        _sortedOutputs.Add(gh2Output);
        return this;
    }

    /// <summary>
    /// Gives a Grasshopper 2 output a node on the canvas.
    /// </summary>
    public Gh1MigrationRule ShowingOutput(int gh2Output)
    {
        _shownOutputs.Add(gh2Output);
        return this;
    }

    /// <summary>
    /// Takes a Grasshopper 2 output's node off the canvas, unless the output is mapped.
    /// </summary>
    public Gh1MigrationRule HidingOutput(int gh2Output)
    {
        _hiddenOutputs.Add(gh2Output);
        return this;
    }

    public Guid Grasshopper1Id { get; }

    public Guid Grasshopper2Id { get; }

    /// <summary>
    /// Returns the IO id of the first Grasshopper 2 input mapped from gh1Input whose type has one,
    /// or Guid.Empty if none does. RelayTypeOf uses it to choose the type of a fan-out parameter.
    /// </summary>
    Guid IoIdOf(Component migrated, int gh1Input)
    {
        Guid id = default;
        foreach (var (gh1, gh2) in _inputs)
            if (gh1 == gh1Input && IO.TryGetIoId(migrated.Parameters.Input(gh2).GetType(), out id, false))
                return id;
        return Guid.Empty;
    }

    /// <summary>
    /// The IO id of the parameter a relay for gh1Input should be: that of the
    /// mapped input, or else that of the aide input it feeds.
    /// </summary>
    Guid RelayTypeOf(Component migrated, int gh1Input, Dictionary<int, (string Id, Component Migrated)> aides)
    {
        // The main component's own mapped input takes priority; the aides are searched only when
        // it yields no id.
        var own = IoIdOf(migrated, gh1Input);
        if (own != Guid.Empty) return own;
        foreach (var aide in aides)
        {
            // aides is keyed by Grasshopper 1 output index, which is also the key of _outputAides,
            // so this lookup always finds its entry.
            foreach (var feed in _outputAides[aide.Key].Feeds)
                if (feed.Gh1Input == gh1Input && IO.TryGetIoId(aide.Value.Migrated.Parameters.Input(feed.Gh2Input).GetType(), out own, false))
                    return own;
        }
        return Guid.Empty;
    }

    /// <summary>
    /// Angle pairs count as mapped, so a wired angle input does not trip the "cannot be dropped"
    /// check.
    /// </summary>
    bool IsMappedInput(int gh1Index)
    { foreach (var (gh1, _) in _inputs) if (gh1 == gh1Index) return true; foreach (var (gh1, _) in _angleInputs) if (gh1 == gh1Index) return true; return false; }

    bool IsMappedOutput(int gh1Index)
    { foreach (var (gh1, _) in _outputs) if (gh1 == gh1Index) return true; foreach (var (gh1, _) in _angleOutputs) if (gh1 == gh1Index) return true; return false; }

    /// <summary>
    /// Only plain output pairs are checked here, so HidingOutput can still hide an output that is
    /// targeted only by an angle pair.
    /// </summary>
    bool IsMappedGh2Output(int gh2Index)
    { foreach (var (_, gh2) in _outputs) if (gh2 == gh2Index) return true; return false; }

    /// <summary>
    /// Whether a Grasshopper 1 parameter has sources or holds persistent data.
    /// </summary>
    static bool IsInUse(IGH_Param input)
    {
        // A wired parameter counts as in use without inspecting its data.
        if (input.SourceCount > 0) return true;
        try
        {
            // Read dynamically because the Grasshopper 1 object's type is not known statically. A
            // missing member or any other failure makes the parameter count as unused.
            dynamic data = ((dynamic)input.UnderlyingObject).PersistentData;
            return data != null && data.DataCount > 0;
        }
        catch { return false; }
    }

    /// <summary>
    /// Whether a Grasshopper 1 parameter measures its angles in degrees.
    /// </summary>
    static bool UsesDegrees(IGH_Param input)
    {
        // Any failure, such as the member not existing, is treated as radians.
        try { return (bool)((dynamic)input.UnderlyingObject).UseDegrees; } catch { return false; }
    }

    /// <summary>
    /// The first persistent number of a Grasshopper 1 parameter, if it holds any.
    /// </summary>
    static bool TryReadPersistentNumber(IGH_Param input, out double value)
    {
        value = 0;
        try
        {
            dynamic data = ((dynamic)input.UnderlyingObject).PersistentData;
            if (data.DataCount == 0) return false;
            // Returns after the first item. For example, stored data of 1.5 and 3 yields 1.5. A
            // non-numeric item throws inside the try block, so the method returns false with value
            // left at 0.
            foreach (dynamic item in (System.Collections.IEnumerable)data.AllData(true))
            { value = (double)item.Value; return true; }
        }
        catch { }
        return false;
    }

    IDocumentObject IMigrateComponent.Migrate(Interop.IGH_Component component)
    {
        int inputCount = component.InputCount;
        int outputCount = component.OutputCount;

        // Grasshopper 1 indices are checked first, before the Grasshopper 2 component is even
        // created.
        foreach (var pair in _inputs)
            if (pair.Gh1Input < 0 || pair.Gh1Input >= inputCount)
                throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} has no input at index {pair.Gh1Input}.");
        foreach (var pair in _outputs)
            if (pair.Gh1Output < 0 || pair.Gh1Output >= outputCount)
                throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} has no output at index {pair.Gh1Output}.");

        // Only wired inputs block migration. An unmapped input that merely holds persistent data
        // is discarded without error, even if it is not marked droppable.
        for (int i = 0; i < inputCount; i++)
            if (!IsMappedInput(i) && !_droppable.Contains(i) && component.Input(i).SourceCount > 0)
                throw new MigrationException($"Input {i} of Grasshopper 1 component {Grasshopper1Id} has no Grasshopper 2 equivalent and cannot be dropped, as it is connected.");
        // Outputs have no equivalent of Dropping, so every wired unmapped output stops the
        // migration.
        for (int i = 0; i < outputCount; i++)
            if (!IsMappedOutput(i) && component.Output(i).TargetCount > 0)
                throw new MigrationException($"Output {i} of Grasshopper 1 component {Grasshopper1Id} has no Grasshopper 2 equivalent and cannot be dropped, as it is connected.");

        // A null result means no Grasshopper 2 component is registered for the id.
        var migrated = Framework.ObjectProxies.TryEmit<Component>(Grasshopper2Id)
            ?? throw new MigrationException($"Grasshopper 2 component {Grasshopper2Id} could not be created.");

        // Grasshopper 2 indices can only be checked now that the component exists. Every throw up
        // to this point leaves the Grasshopper 1 wiring untouched.
        foreach (var pair in _inputs)
            if (pair.Gh2Input < 0 || pair.Gh2Input >= migrated.Parameters.InputCount)
                throw new MigrationException($"Grasshopper 2 component {Grasshopper2Id} has no input at index {pair.Gh2Input}.");
        foreach (var pair in _outputs)
            if (pair.Gh2Output < 0 || pair.Gh2Output >= migrated.Parameters.OutputCount)
                throw new MigrationException($"Grasshopper 2 component {Grasshopper2Id} has no output at index {pair.Gh2Output}.");
        foreach (var a in _angleInputs)
            if (a.Gh1 < 0 || a.Gh1 >= inputCount || a.Gh2 < 0 || a.Gh2 >= migrated.Parameters.InputCount)
                throw new MigrationException($"Angle input map ({a.Gh1}, {a.Gh2}) is out of range for {Grasshopper1Id} -> {Grasshopper2Id}.");
        foreach (var a in _angleOutputs)
            if (a.Gh1 < 0 || a.Gh1 >= outputCount || a.Gh2 < 0 || a.Gh2 >= migrated.Parameters.OutputCount)
                throw new MigrationException($"Angle output map ({a.Gh1}, {a.Gh2}) is out of range for {Grasshopper1Id} -> {Grasshopper2Id}.");
        foreach (var p in _values)
            if (p.Gh2Input < 0 || p.Gh2Input >= migrated.Parameters.InputCount)
                throw new MigrationException($"Grasshopper 2 component {Grasshopper2Id} has no input at index {p.Gh2Input}.");

        // Relays are only needed for inputs in use and outputs with targets.
        var relayInputs = new HashSet<int>();
        // A relay requires both a ViaInput registration and actual use. An unused relayed input
        // falls through to plain transfer.
        foreach (var pair in _inputs)
            if (_inputRelays.ContainsKey(pair.Gh1Input) && IsInUse(component.Input(pair.Gh1Input)))
                relayInputs.Add(pair.Gh1Input);
        var relayOutputs = new HashSet<int>();
        var aidedOutputs = new HashSet<int>();
        // Outputs without targets are never relayed or aided, even when registered, and are
        // transferred plainly instead.
        foreach (var pair in _outputs)
            if (component.Output(pair.Gh1Output).TargetCount > 0)
            {
                if (_outputRelays.ContainsKey(pair.Gh1Output)) relayOutputs.Add(pair.Gh1Output);
                if (_outputAides.ContainsKey(pair.Gh1Output)) aidedOutputs.Add(pair.Gh1Output);
            }

        // Aides are created and checked before any Grasshopper 1 wiring moves, so a missing or
        // incomplete aide fails the migration without touching the document.
        var builtAides = new Dictionary<int, (Component Aide, int Input, int Output)>();
        foreach (var out_ in aidedOutputs)
        {
            var entry = _outputAides[out_];
            var aide = Framework.ObjectProxies.TryEmit<Component>(entry.Aide)
                ?? throw new MigrationException($"Migration aide {entry.Aide} could not be created.");
            // An aide declares its pass-through parameter indices through these custom values. A
            // missing value reads as -1 and is rejected.
            var inputIndex = aide.CustomValues.Get("MigrationRelayInput", -1);
            var outputIndex = aide.CustomValues.Get("MigrationRelayOutput", -1);
            if (inputIndex < 0 || outputIndex < 0)
                throw new MigrationException($"Migration aide {entry.Aide} does not name its pass-through parameters.");
            builtAides[out_] = (aide, inputIndex, outputIndex);
        }

        // Inputs that also feed an aide go through a shared fan-out instead of
        // being transferred directly.
        var feedingInputs = new HashSet<int>();
        // Only feed inputs that are in use are routed through a fan. Unused ones stay in the plain
        // transfer if they are mapped.
        foreach (var out_ in aidedOutputs)
            foreach (var feed in _outputAides[out_].Feeds)
                if (IsInUse(component.Input(feed.Gh1Input))) feedingInputs.Add(feed.Gh1Input);

        var plainInputs = new List<(int, int)>();
        // Relayed and fanned inputs are left out of this transfer because their wiring is moved to
        // a relay or fan parameter later.
        foreach (var pair in _inputs)
            if (!relayInputs.Contains(pair.Gh1Input) && !feedingInputs.Contains(pair.Gh1Input))
                plainInputs.Add(pair);
        component.TransferInputs(migrated, plainInputs.ToArray());

        // The list is reused to hold output pairs for TransferOutputs.
        plainInputs.Clear();
        foreach (var pair in _outputs)
            if (!relayOutputs.Contains(pair.Gh1Output) && !aidedOutputs.Contains(pair.Gh1Output))
                plainInputs.Add(pair);
        component.TransferOutputs(migrated, plainInputs.ToArray());

        foreach (var pair in _values)
        {
            // Runs after the plain transfer, and the input is made visible on the canvas.
            IGH_Param.SetPersistent(migrated.Parameters.Input(pair.Gh2Input), pair.Values);
            IGH_Component.ShowModularInput(migrated, pair.Gh2Input);
        }

        foreach (var index in _sortedOutputs)
            if (index >= 0 && index < migrated.Parameters.OutputCount)
            {
                var output = migrated.Parameters.Output(index);
                // Sorting is added to whatever modifiers the output already carries.
                output.Modifiers = output.Modifiers.WithSorting();
                IGH_Component.ShowModularOutput(migrated, index);
            }

        foreach (var index in _hiddenOutputs)
            if (index >= 0 && index < migrated.Parameters.OutputCount
                && !IsMappedGh2Output(index))
                IGH_Component.HideModularOutput(migrated, index);

        foreach (var index in _shownOutputs)
            if (index >= 0 && index < migrated.Parameters.OutputCount)
                IGH_Component.ShowModularOutput(migrated, index);

        foreach (var expr in _expressions)
            if (migrated.Parameters.Input(expr.Key) is AbstractParameter ab)
            {
                // Any existing expression takes the place of x in the new one.
                var existing = ab.ExpressionText;
                // Composes the two expressions. For example, with existing "x*2" and new "x+1" the
                // input becomes "(x*2)+1". The \b boundaries leave names such as "max" untouched.
                ab.ExpressionText = string.IsNullOrWhiteSpace(existing)
                    ? expr.Value
                    : System.Text.RegularExpressions.Regex.Replace(expr.Value, "\\bx\\b", "(" + existing + ")");
                ab.ExpressionEnabled = true;
                IGH_Component.ShowModularInput(migrated, expr.Key);
            }

        foreach (var expr in _outputExpressions)
            if (migrated.Parameters.Output(expr.Key) is AbstractParameter ab)
            {
                // Any x in the existing expression is replaced by the new one.
                var existing = ab.ExpressionText;
                // The composition goes the other way. With existing "x*2" and new "x+1" the output
                // becomes "(x+1)*2".
                ab.ExpressionText = string.IsNullOrWhiteSpace(existing)
                    ? expr.Value
                    : System.Text.RegularExpressions.Regex.Replace(existing, "\\bx\\b", "(" + expr.Value + ")");
                ab.ExpressionEnabled = true;
                IGH_Component.ShowModularOutput(migrated, expr.Key);
            }

        // Connected angle inputs get a conversion component; unconnected ones
        // carry their stored number over as an angle.
        var angledIn = new List<(int Gh1, int Gh2)>();
        foreach (var pair in _angleInputs)
        {
            var input = component.Input(pair.Gh1);
            // Wired angle inputs are deferred to the group, which adds a conversion component
            // later.
            if (input.SourceCount > 0)
            {
                angledIn.Add(pair);
                continue;
            }

            // An unwired input with no stored number is left at the Grasshopper 2 default.
            if (TryReadPersistentNumber(input, out var value))
            {
                // The degree flag decides the unit. A stored 90 becomes 90 degrees when UseDegrees
                // is set, and 90 radians otherwise.
                IGH_Param.SetPersistent(migrated.Parameters.Input(pair.Gh2), UsesDegrees(input)
                    ? Types.Numeric.Angle.FromDegrees(value)
                    : Types.Numeric.Angle.FromRadians(value));
                IGH_Component.ShowModularInput(migrated, pair.Gh2);
            }
        }

        // Connected angle outputs get a decomposition component; unconnected
        // ones map directly.
        var angledOut = new List<(int Gh1, int Gh2)>();
        foreach (var pair in _angleOutputs)
        {
            var output = component.Output(pair.Gh1);
            if (output.TargetCount > 0) angledOut.Add(pair);
            else { output.TransferModifiers(migrated.Parameters.Output(pair.Gh2)); IGH_Component.ShowModularOutput(migrated, pair.Gh2); }
        }

        // Plain mappings alone need no surrounding objects, so the component is returned
        // unwrapped.
        if (relayInputs.Count == 0 && relayOutputs.Count == 0 && aidedOutputs.Count == 0 && angledIn.Count == 0 && angledOut.Count == 0)
            return migrated;

        var group = new MultiObjectWrapper(component.Name);
        // Connection addresses take the form "id[index]", so "main[2]" is parameter 2 of the
        // migrated component.
        group.Add("main", migrated);

        // A null result from AddAngle means the conversion component could not be built.
        foreach (var pair in angledIn)
            if (group.AddAngle($"main[{pair.Gh2}]", component.Input(pair.Gh1)) == null)
                throw new MigrationException($"The angle conversion component for input {pair.Gh1} of {Grasshopper1Id} could not be created.");

        foreach (var pair in angledOut)
            if (group.AddAngleOutput($"main[{pair.Gh2}]", component.Output(pair.Gh1)) == null)
                throw new MigrationException($"The angle decomposition component for output {pair.Gh1} of {Grasshopper1Id} could not be created.");

        foreach (var pair in _inputs)
            if (relayInputs.Contains(pair.Gh1Input) && _inputRelays.TryGetValue(pair.Gh1Input, out var relay))
            {
                // The factory runs on each migration, so every group gets its own relay parameter.
                // The "MigrationRelay" flag marks it as a migration relay.
                var relayParam = relay();
                ((IDocumentObject)relayParam).CustomValues.Set("MigrationRelay", true);
                var gh1Param = component.Input(pair.Gh1Input);
                // Wiring and expression go to the relay, while modifiers go to the main
                // component's input that the relay feeds.
                gh1Param.TransferWiring(relayParam);
                gh1Param.TransferExpression(relayParam);
                gh1Param.TransferModifiers(migrated.Parameters.Input(pair.Gh2Input));
                var id = $"in{pair.Gh1Input}";
                group.Add(id, relayParam);
                group.Connect(id, $"main[{pair.Gh2Input}]");
            }

        foreach (var pair in _outputs)
            if (relayOutputs.Contains(pair.Gh1Output) && _outputRelays.TryGetValue(pair.Gh1Output, out var relay))
            {
                var relayParam = relay();
                ((IDocumentObject)relayParam).CustomValues.Set("MigrationRelay", true);
                var gh1Param = component.Output(pair.Gh1Output);
                gh1Param.TransferWiring(relayParam);
                gh1Param.TransferExpression(relayParam);
                gh1Param.TransferModifiers(migrated.Parameters.Output(pair.Gh2Output));
                var id = $"out{pair.Gh1Output}";
                group.Add(id, relayParam);
                // Data flows out of the main component into the relay, which now holds the
                // Grasshopper 1 output's targets.
                group.Connect($"main[{pair.Gh2Output}]", id);
            }

        // Each aided output feeds its aide's pass-through input, and the aide's
        // pass-through output takes over the Grasshopper 1 output's targets.
        var aides = new Dictionary<int, (string Id, Component Migrated)>();
        foreach (var pair in _outputs)
            if (aidedOutputs.Contains(pair.Gh1Output) && _outputAides.TryGetValue(pair.Gh1Output, out var entry))
            {
                // The aides were already emitted and validated in the earlier loop, so only the
                // wiring remains to be done here.
                var (aide, inputIndex, outputIndex) = builtAides[pair.Gh1Output];
                var aideId = $"aide{pair.Gh1Output}";
                group.Add(aideId, aide);
                // The mapped main output feeds the aide's pass-through input, and the aide's
                // pass-through output takes over the downstream wiring.
                group.Connect($"main[{pair.Gh2Output}]", $"{aideId}[{inputIndex}]");
                var gh1Param = component.Output(pair.Gh1Output);
                gh1Param.TransferWiring(aide.Parameters.Output(outputIndex));
                gh1Param.TransferExpression(aide.Parameters.Output(outputIndex));
                gh1Param.TransferModifiers(aide.Parameters.Output(outputIndex));
                aides[pair.Gh1Output] = (aideId, aide);
            }

        // Each input that feeds an aide gets one fan-out relay, which drives
        // both the main component and the aides.
        var fans = new Dictionary<int, string>();
        foreach (var gh1 in feedingInputs)
        {
            var gh1Param = component.Input(gh1);
            // A wired input gets a generic Relay. An input holding only persistent data gets a
            // parameter whose type matches the input it feeds, found by RelayTypeOf, so the data
            // has a typed home.
            IParameter feedParam = gh1Param.SourceCount > 0
                ? new Grasshopper2.Parameters.Special.Relay()
                : Framework.ObjectProxies.TryEmit<IParameter>(RelayTypeOf(migrated, gh1, aides));
            // Null covers the case where RelayTypeOf finds no IO id or the emitted object is not a
            // parameter.
            if (feedParam == null)
                throw new MigrationException($"No relay could be created for input {gh1} of Grasshopper 1 component {Grasshopper1Id}.");
            ((IDocumentObject)feedParam).CustomValues.Set("MigrationRelay", true);
            gh1Param.TransferWiring(feedParam);
            gh1Param.TransferExpression(feedParam);
            var fanId = $"fan{gh1}";
            group.Add(fanId, feedParam);
            fans[gh1] = fanId;
            // The modifiers and the connection are applied once for each main input this
            // Grasshopper 1 input maps to. A feed input with no mapping drives only aides.
            foreach (var pair in _inputs)
                if (pair.Gh1Input == gh1)
                {
                    gh1Param.TransferModifiers(migrated.Parameters.Input(pair.Gh2Input));
                    group.Connect(fanId, $"main[{pair.Gh2Input}]");
                }
        }
        // Every aide feed whose Grasshopper 1 input received a fan is connected from that shared
        // fan, so one source drives both the main component and the aides.
        foreach (var aid in aides)
            foreach (var feed in _outputAides[aid.Key].Feeds)
                if (fans.TryGetValue(feed.Gh1Input, out var fanId))
                {
                    group.Connect(fanId, $"{aid.Value.Id}[{feed.Gh2Input}]", 0, false);
                    // The aide input also receives the Grasshopper 1 input's modifiers, in
                    // addition to the main input.
                    component.Input(feed.Gh1Input).TransferModifiers(aid.Value.Migrated.Parameters.Input(feed.Gh2Input));
                }

        return group;
    }
}
