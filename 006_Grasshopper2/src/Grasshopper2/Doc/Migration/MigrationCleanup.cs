using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Undo;

namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// Removes objects which the migration created along the way and which no longer mean anything on their
  /// own — single object groups and redundant migration relays.
  /// </summary>
  static class MigrationCleanup
  {
    /// <summary>
    /// The number of redundant relays and singleton groups removed from the document.
    /// </summary>
    public static int Run(Document document)
    {
      // A null document has nothing to clean, and counts as zero removals.
      if (document is null) return 0;
      int removed = 0;
      // Failures are logged and not rethrown, so a partial cleanup can stand.
      try
      {
        // Relays go first, so a migration group left holding one live object once its relays are
        // gone is removed in the same run.
        removed += RemoveRedundantRelays(document);
        removed += RemoveSingletonGroups(document);
      }
      catch (Exception ex) { Diagnostics.Logger.Add(ex, "MigrationCleanup.Run()"); }
      return removed;
    }

    /// <summary>
    /// The relay a parameter belongs to, if any.
    /// A relay is either a loose parameter tagged as one, or a parameter of the pass-through pair a migration aide holds.
    /// </summary>
    /// <returns>
    /// The relay object, its input and its output parameter, or null when this parameter is not part of a migration relay.
    /// </returns>
    static Link LinkAt(IParameter parameter)
    {
      if (parameter is null) return null;
      // Top level parameters carry the work themselves, the input and the output are the same parameter.
      if (parameter.CustomValues.Get("MigrationRelay", false) && parameter.ParentObject is null)
      {
        return new Link { Object = parameter, In = parameter, Out = parameter };
      }
      // A migration aide holds its pass-through pair at the input and output it was tagged with.
      if (parameter.ParentObject is Components.Component component && component.CustomValues.Get("MigrationRelay", false))
      {
        int input = component.CustomValues.Get("MigrationRelayInput", -1);
        int output = component.CustomValues.Get("MigrationRelayOutput", -1);
        // Indices outside the component's current parameters mean the tag no longer fits, and the
        // component is then not treated as a relay.
        if (input < 0 || output < 0 || input >= component.Parameters.InputCount || output >= component.Parameters.OutputCount)
        {
          return null;
        }
        Link link = new Link { Object = component, In = component.Parameters.Input(input), Out = component.Parameters.Output(output) };
        // Any other parameter of the aide does not make it part of a relay.
        if (!ReferenceEquals(link.In, parameter) && !ReferenceEquals(link.Out, parameter)) return null;
        return link;
      }
      return null;
    }

    // Remove a chain of redundant migration relays which carry nothing, working from the input of a relay:
    // A -> [B0,B1,B2]->[C0,C1,C2] => A->[C0,C1,C2], remove [B0,B1,B2]
    // Relays are chained sometimes:
    // A -> [B0,B1,B2]->[C0,C1,C2]-> [D0,D1,D2] => A->[D0,D1,D2], remove [B0,B1,B2] and [C0,C1,C2]
    static int RemoveRedundantRelays(Document document)
    {
      ObjectList objects = document.Objects;
      int removed = 0;
      // Every pass rescans the document. The loop ends once a pass removes nothing, which has to
      // happen because every other pass removes objects.
      for (; ; )
      {
        int pass = RemoveRedundantRelaysOnce(objects);
        if (pass == 0) return removed;
        removed += pass;
      }
    }

    /// <summary>
    /// Removes the redundant relay chains found in a single pass over the document.
    /// </summary>
    static int RemoveRedundantRelaysOnce(ObjectList objects)
    {
      // A relay is either a loose parameter with the tag, or a migration aide with the tag.
      List<Link> links = new List<Link>();
      foreach (IDocumentObject obj in objects.Forwards.ToArray())
      {
        if (!obj.CustomValues.Get("MigrationRelay", false)) continue;
        if (obj is IParameter loose)
        {
          // LinkAt gives null for a tagged parameter that has a parent; such entries are skipped
          // below.
          links.Add(LinkAt(loose));
          continue;
        }
        if (obj is Components.Component component && component.Parameters.InputCount > 0)
        {
          links.Add(LinkAt(component.Parameters.Input(component.CustomValues.Get("MigrationRelayInput", 0))));
        }
      }

      int removed = 0;
      HashSet<Guid> done = new HashSet<Guid>();
      foreach (Link found in links)
      {
        if (found is null) continue;
        // Relays removed earlier in this pass are skipped, because their links no longer describe
        // the document.
        if (done.Contains(found.Object.InstanceId)) continue;
        Link link = found;

        // Walk back to the start of any relay chain which feeds this one.
        while (link.In.Inputs.Count == 1)
        {
          // The walk stops at the first upstream parameter that is not a relay, or at a relay fed
          // by more than one wire.
          Link before = LinkAt(objects.FindParameter(link.In.Inputs[0]));
          if (before is null) break;
          link = before;
        }
        // With zero or several inputs there is no single source to connect the targets to, so the
        // chain is kept.
        if (link.In.Inputs.Count != 1) continue;

        IParameter source = objects.FindParameter(link.In.Inputs[0]);
        if (source is null) continue;

        List<Link> chain = new List<Link>();
        List<IParameter> targets = new List<IParameter>();
        // Collect fails on a missing parameter, on a relay entered other than through its input,
        // or on a relay with more than one input. The whole chain is then kept.
        if (!Collect(objects, link, chain, targets)) continue;

        // A chain that feeds nothing is kept.
        if (targets.Count == 0) continue;

        // Only merge when every target is of the source's type and no relay in the chain alters the data.
        Type type = source.GetType();
        // Types must match exactly, since a relay between parameters of different types may
        // convert the data.
        if (targets.Any(t => t.GetType() != type)) continue;
        if (chain.Any(Modifies)) continue;

        // Feed every target straight from the source, at the position the relay held,
        // then disconnect and remove the relays.
        foreach (IParameter target in targets)
        {
          Link from = chain.First(c => target.Inputs.IndexOf(c.Out.InstanceId) >= 0);
          // Connecting at the index the relay's wire held keeps the order of the target's inputs
          // unchanged.
          int at = target.Inputs.IndexOf(from.Out.InstanceId);
          Connections.Disconnect(from.Out, target);
          Connections.Connect(source, target, int.MaxValue, at);
        }
        Connections.Disconnect(source, link.In);
        foreach (Link aide in chain)
        {
          // Every parameter of the relay object is disconnected, not only the pass-through pair,
          // so no wire is left pointing at a removed object.
          foreach (IParameter parameter in aide.Object.EntireFamily.OfType<IParameter>())
          {
            Connections.DisconnectAllInputs(parameter);
            Connections.DisconnectAllOutputs(parameter);
          }
          // The relay is marked even if Remove fails, so it is never processed twice in one pass.
          done.Add(aide.Object.InstanceId);
          if (objects.Remove(aide.Object)) removed++;
        }
        Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Migration cleanup removed {chain.Count} redundant relay(s) between {source.Nomen.Name} parameters.");
      }
      return removed;
    }

    /// <summary>
    /// Whether either parameter of a relay alters the data passing through it.
    /// </summary>
    static bool Modifies (Link link) => Modifies(link.In) ||
      !ReferenceEquals(link.In, link.Out) && Modifies(link.Out);
    static bool Modifies (IParameter parameter)
    {
      if (!parameter.Modifiers.IsEmpty) return true;
      // Expressions, boolean negation, unitisation and domain normalisation all alter the data.
      if (parameter is AbstractParameter abstractParameter && abstractParameter.ExpressionEnabled
          && !string.IsNullOrWhiteSpace(abstractParameter.ExpressionText))
      {
        return true;
      }
      if (parameter is BooleanParameter boolean && boolean.NegateValues) return true;
      if (parameter is VectorParameter vector && vector.UnitiseVectors) return true;
      if (parameter is FieldParameter field && field.UnitiseFields) return true;
      if (parameter is CurveParameter curve && curve.NormaliseDomains != CurveParameter.NormalisationMethod.None) return true;
      if (parameter is SurfaceParameter surface && surface.NormaliseDomains != CurveParameter.NormalisationMethod.None) return true;
      return false;
    }

    /// <summary>
    /// Follows the outputs of a relay, collecting every relay between it and a parameter which is not a relay.
    /// </summary>
    static bool Collect(ObjectList objects, Link link, List<Link> chain, List<IParameter> targets)
    {
      // A relay with zero or several inputs cannot be bypassed, so any chain reaching one is
      // rejected.
      if (link.In.Inputs.Count != 1) return false;
      chain.Add(link);
      foreach (Guid id in link.Out.Outputs.ToArray())
      {
        IParameter target = objects.FindParameter(id);
        // A dangling output id rejects the whole chain rather than dropping only that branch.
        if (target is null) return false;
        Link next = LinkAt(target);
        if (next is null)
        {
          targets.Add(target);
          continue;
        }
        // A relay may only be entered through its input parameter.
        if (!ReferenceEquals(next.In, target)) return false;
        // Branches are followed depth first, and all of them must succeed for the chain to be
        // merged.
        if (!Collect(objects, next, chain, targets)) return false;
      }
      return true;
    }

    /// <summary>
    /// Removes the groups which the migration created, when they enclose no more than one
    /// object still in the document.
    /// </summary>
    static int RemoveSingletonGroups(Document document)
    {
      ObjectList objects = document.Objects;
      GroupObject[] groups = objects.Groups.Where(g => g.CustomValues.Get("MigrationGroup", false)).ToArray();
      int removed = 0;
      foreach (GroupObject group in groups)
      {
        int count = 0;
        // A null content list counts as empty, so that group is removed.
        foreach (Guid id in group.ContentIds ?? Array.Empty<Guid>())
        {
          // Only ids still in the document count, so members removed by relay cleanup no longer
          // keep the group alive.
          if (objects.Find(id) != null) count++;
        }
        // Groups with zero or one live member are removed. For example, a group of a relay and one
        // component drops to one member once the relay is removed, and then goes too.
        if (count > 1) continue;
        if (objects.Remove(group)) removed++;
      }
      return removed;
    }

    sealed class Link
    {
      public IDocumentObject Object;
      // The parameter which is read, and the parameter which is written.
      public IParameter In;
      public IParameter Out;
    }
  }
}
