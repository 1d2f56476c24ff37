using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;

namespace MigrationComponents.Core {
  /// <summary>
  /// Migrates a single Grasshopper 1 component to one or more Grasshopper 2
  /// components, one per output that is connected downstream. When only one
  /// such component is needed, it is used directly; otherwise the components
  /// are combined in a Grasshopper2.Doc.Migration.MultiObjectWrapper so each downstream consumer gets
  /// only the output it actually uses.
  /// Inputs that are wired or hold persistent data are expected to have a
  /// Grasshopper 2 equivalent (possibly a migration relay).
  /// </summary>
  sealed class Gh1FanOutMigrator : IMigrateComponent {
    /// <summary>
    /// One Gh2 component built for a single Gh1 output, mapped to its Gh2Output.
    /// </summary>
    internal sealed class Part {
      internal int Gh1Output;
      internal Func<Component> Factory;
      /// <summary>Pairs of (Gh1 input index, Gh2 input index) to wire within this part.</summary>
      internal (int, int)[] Inputs;
      internal int Gh2Output;
      internal Action<Component> Setup;
    }

    readonly int _inputCount;
    readonly Func<IParameter> _relay;
    readonly Part[] _parts;

    internal Gh1FanOutMigrator(string gh1Id, int inputCount, Func<IParameter> relay, params Part[] parts) {
      Grasshopper1Id = new Guid(gh1Id);
      _inputCount = inputCount;
      _relay = relay;
      _parts = parts;
    }

    public Guid Grasshopper1Id { get; }

    /// <summary>Returns true if an input without Grasshopper 2 equivalent that holds data at the given index can safely be dropped.</summary>
    internal Func<int, IGH_Param, bool> Droppable { get; set; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component) {
      if (component.InputCount != _inputCount)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have {_inputCount} inputs.");
      foreach (var part in _parts)
        if (part.Gh1Output >= component.OutputCount)
          throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} has no output {part.Gh1Output}.");

      for (int i = 0; i < _inputCount; i++) {
        // Inputs referenced by any part are handled during wiring; only Gh1 inputs that no part
        // maps are checked here.
        if (_parts.Any(p => p.Inputs.Any(pair => pair.Item1 == i))) continue;
        var input = component.Input(i);
        if (input.SourceCount > 0)
          throw new MigrationException($"Input {i} of Grasshopper 1 component {Grasshopper1Id} is wired, but has no Grasshopper 2 equivalent.");
        // Unmapped inputs holding persistent data fail unless Droppable accepts them; a null
        // Droppable counts as not droppable.
        if (!Gh1Persistent.IsEmpty(input) && !(Droppable?.Invoke(i, input) ?? false))
          throw new MigrationException($"Input {i} of Grasshopper 1 component {Grasshopper1Id} is in use, but has no Grasshopper 2 equivalent.");
      }

      // Only outputs with downstream targets produce a part, so unused outputs create no Gh2
      // component.
      var parts = _parts.Where(p => component.Output(p.Gh1Output).TargetCount > 0).ToList();
      // With no outputs connected, the first part is still created so the migrated component does
      // not vanish.
      if (parts.Count == 0)
        parts.Add(_parts[0]);

      var made = new List<(Part Spec, Component Comp)>();
      foreach (var spec in parts) {
        var comp = spec.Factory();
        spec.Setup?.Invoke(comp);
        component.TransferOutputs(comp, (spec.Gh1Output, spec.Gh2Output));
        made.Add((spec, comp));
      }
      // A single part receives the Gh1 inputs directly, with no wrapper or relay.
      if (made.Count == 1) {
        component.TransferInputs(made[0].Comp, made[0].Spec.Inputs);
        return made[0].Comp;
      }

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      for (int i = 0; i < made.Count; i++)
        wrapper.Add($"part{i}", made[i].Comp);
      for (int gh1 = 0; gh1 < _inputCount; gh1++) {
        var pairs = new List<(int Part, int Gh2)>();
        for (int i = 0; i < made.Count; i++)
          foreach (var (src, dst) in made[i].Spec.Inputs)
            if (src == gh1)
              pairs.Add((i, dst));
        // An input used by exactly one part moves straight to that part's input.
        if (pairs.Count == 1)
          component.TransferInputs(made[pairs[0].Part].Comp, (gh1, pairs[0].Gh2));
        else if (pairs.Count > 1) {
          // An input shared by several parts moves its wiring and expression onto one relay that
          // feeds every part.
          var relay = _relay();
          relay.CustomValues.Set("MigrationRelay", true);
          var input = component.Input(gh1);
          input.TransferWiring(relay);
          input.TransferExpression(relay);
          var id = $"input{gh1}";
          wrapper.Add(id, relay);
          for (int k = 0; k < pairs.Count; k++) {
            // Modifiers are copied to each consuming input rather than placed on the relay.
            input.TransferModifiers(made[pairs[k].Part].Comp.Parameters.Input(pairs[k].Gh2));
            // The last argument is true only for k == 0; its effect depends on
            // Grasshopper2.Doc.Migration.MultiObjectWrapper.Connect.
            wrapper.Connect(id, $"part{pairs[k].Part}[{pairs[k].Gh2}]", 0, k == 0);
          }
        }
      }
      return wrapper;
    }
  }
}
