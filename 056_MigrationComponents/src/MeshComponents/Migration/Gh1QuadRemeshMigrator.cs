/*
 * Converts a Grasshopper 1 Quad Remesh component into its Grasshopper 2 counterpart. Migrate first
 * reads the settings that feed the old component's third input into an Options record. Those
 * settings come either from stored parameters or from a single upstream Settings component. A
 * migration rule then carries the shape and guide wires over and drops the settings input.
 * Finally, the returned component's inputs are filled from Options: the quad count or the edge
 * length, the remaining settings through Set, and then any wired settings, which have their stored
 * values cleared and are tagged so their wires can be rebuilt.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace MeshComponents.Migration
{
    /// <summary>
    /// Migrates the Grasshopper 1 Quad Remesh component to the Grasshopper 2 one.
    /// </summary>
    public sealed class Gh1QuadRemeshMigrator : IMigrateComponent
    {
        /// <summary>
        /// Used both as the Grasshopper 1 id this migrator answers to and as the id handed to the
        /// migration rule.
        /// </summary>
        private const string Gh1Id = "1a17d3f0-c8f8-4ee9-8dab-ea1c29db6a49";

        System.Guid IMigrateBase.Grasshopper1Id => new System.Guid(Gh1Id);

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            // Inputs 0 to 2 and output 0 are all addressed below, so a component with fewer of
            // them cannot be mapped.
            if (component.InputCount < 3 || component.OutputCount < 1)
            {
                throw new MigrationException("Grasshopper 1 Quad Remesh does not have a shape, guides, settings and a mesh.");
            }

            // Options are read before the rule runs, so a settings layout that cannot be migrated
            // throws here before anything is built.
            var options = ReadOptions(component.Input(2));

            // Shape and guides carry over; the settings are opened into their own inputs.
            var migrated = ((IMigrateComponent)new Gh1MigrationRule(
                Gh1Id,
                "00000000-e7a7-4dd7-b7cb-5d67bfc2a2a0",
                new[] { (0, 0), (1, 7) },
                new[] { (0, 0) }).Dropping(2)).Migrate(component);

            // The rule may return the component itself or a wrapper around several objects; in the
            // wrapper case the component is looked up under the name main.
            var remesh = (migrated as Grasshopper2.Components.Component)
                         ?? (migrated as Grasshopper2.Doc.Migration.MultiObjectWrapper)?.Find("main") as Grasshopper2.Components.Component;
            if (remesh == null)
            {
                throw new MigrationException("Grasshopper 1 Quad Remesh did not migrate onto a single component.");
            }

            // Wired entries hold the Grasshopper 2 input index, where 1 is the quad count and 2 is
            // the edge length, following the index table in ReadOptions.
            var countFromSettings = options.Wired.Exists(item => item.Item2 == 1);
            var edgeWired = options.Wired.Exists(item => item.Item2 == 2);
            // A wired length or a stored length above zero selects length mode, and the -1 default
            // from ReadOptions falls through to count mode. In length mode input 1 loses its
            // value, and a wired length leaves input 2 empty for its wire.
            if (edgeWired || options.Length > 0)
            {
                if (countFromSettings)
                {
                    // Setting a length makes Grasshopper 1 ignore the quad count altogether, which
                    // Grasshopper 2 does not model.
                    throw new MigrationException("The Grasshopper 1 Quad Remesh settings wire the quad count while also using an edge length, which Grasshopper 2 would resolve the other way round.");
                }

                remesh.Parameters.Input(1).PersistentDataWeak = null;
                if (!edgeWired)
                {
                    IGH_Param.SetPersistent(remesh.Parameters.Input(2), new object[] { options.Length });
                }
            }
            else if (!countFromSettings)
            {
                // In count mode with an unwired count, the read count goes to input 1; when the
                // Settings component is read, that count falls back to 1000.
                IGH_Param.SetPersistent(remesh.Parameters.Input(1), new object[] { options.Count });
            }

            // Adaptive size is clamped to 0..100 and rounded to an integer, so 37.5 becomes 38 and
            // 150 becomes 100. The last argument of each Set is the Grasshopper 2 default that
            // decides whether the input is shown.
            Set(remesh, 3, (int)Math.Round(Math.Max(0.0, Math.Min(100.0, options.AdaptiveSize)), MidpointRounding.AwayFromZero), 50);
            Set(remesh, 4, options.AdaptiveCount, true);
            Set(remesh, 5, options.Edges, 0);
            Set(remesh, 6, options.HardEdges, true);
            Set(remesh, 8, options.Guides, 0);
            Set(remesh, 9, options.Symmetry, 0);

            // This runs after the Set calls, so for a wired input the value just stored by Set is
            // cleared again, and the input is shown even if that value matched the default.
            foreach (var (sourceParam, index) in options.Wired)
            {
                var input = remesh.Parameters.Input(index);
                input.PersistentDataWeak = null; // the value is carried by the wire, not stored with it

                // The wire lands on the record the migration rule leaves behind, keyed by the original id.
                input.CustomValues.Set("Grasshopper1TargetId", sourceParam.InstanceId);

                // The Grasshopper 1 settings input's modifiers and expression move onto the new
                // input together with its wire.
                sourceParam.TransferModifiers(input);
                sourceParam.TransferExpression(input);
                IGH_Component.ShowModularInput(remesh, index);
            }

            return migrated;
        }

        /// <summary>
        /// Stores one value on the input and shows the optional input only when the value differs
        /// from the Grasshopper 2 default, so unchanged settings stay hidden. Equals compares boxed
        /// values, so value and default must share a type, such as int with int or bool with bool.
        /// </summary>
        private static void Set(Grasshopper2.Components.Component remesh, int index, object value, object gh2Default)
        {
            IGH_Param.SetPersistent(remesh.Parameters.Input(index), new object[] { value });
            if (!Equals(value, gh2Default))
            {
                IGH_Component.ShowModularInput(remesh, index);
            }
        }

        /// <summary>
        /// The options carried by a Grasshopper 1 Quad Remesh Settings component.
        /// </summary>
        private static Options ReadOptions(IGH_Param settings)
        {
            // With no wire, the stored Quad Remesh parameters are used, or freshly constructed
            // parameters when none can be read.
            if (settings.SourceCount == 0)
            {
                return FromParameters(Gh1Persistent.TryRead(settings, out Rhino.Geometry.QuadRemeshParameters parameters)
                                          ? parameters
                                          : new Rhino.Geometry.QuadRemeshParameters());
            }

            if (settings.SourceCount > 1)
            {
                throw new MigrationException("The Settings input of Grasshopper 1 Quad Remesh has several sources.");
            }

            // Dynamic access reaches the upstream component. Any failure leaves source null or the
            // id empty, and the id check below turns that into a MigrationException.
            dynamic source = null;
            try { source = ((dynamic)settings.UnderlyingObject).Sources[0].Attributes.GetTopLevel.DocObject; }
            catch { } // the type check below still runs

            Guid sourceId = Guid.Empty;
            try { sourceId = (Guid)source.ComponentGuid; }
            catch { }
            if (sourceId != SettingsComponentId)
            {
                throw new MigrationException("The Settings input of Grasshopper 1 Quad Remesh is not fed by a Quad Remesh Settings component.");
            }

            // Maps each Settings component input by position to the Grasshopper 2 input it
            // becomes; for example, Settings input 3, read as the length, goes to input 2.
            int[] indices = { 1, 3, 4, 2, 6, 5, 9, 8 };
            var wireds = new IGH_Param[8];
            var options = new Options();
            for (int i = 0; i < wireds.Length; i++)
            {
                // All eight settings inputs are wrapped whether wired or not, because their stored
                // values are read below.
                wireds[i] = new IGH_Param(source.Params.Input[i]);
                if (wireds[i].SourceCount > 0)
                {
                    options.Wired.Add((wireds[i], indices[i]));
                }
            }

            // The wires move onto the migrated component, which only works when the settings
            // component feeds nothing else.
            if (options.Wired.Count > 0)
            {
                // Zero recipients also fails, as does any error reading the count, since that
                // leaves it at 0.
                int recipients = 0;
                try { recipients = source.Params.Output[0].Recipients.Count; }
                catch { }
                if (recipients != 1)
                {
                    throw new MigrationException("The Grasshopper 1 Quad Remesh Settings component has wired inputs and feeds several components, so its wires cannot be carried over.");
                }
            }

            // The second argument is the default passed to Gh1Persistent.Read; the -1 length stays
            // below the zero threshold Migrate uses for length mode.
            options.Count = Gh1Persistent.Read(wireds[0], 1000);
            options.AdaptiveSize = Gh1Persistent.Read(wireds[1], 0.0);
            options.AdaptiveCount = Gh1Persistent.Read(wireds[2], false);
            options.Length = Gh1Persistent.Read(wireds[3], -1.0);
            options.HardEdges = Gh1Persistent.Read(wireds[4], false);
            options.Edges = Gh1Persistent.Read(wireds[5], 0);
            options.Symmetry = Gh1Persistent.Read(wireds[6], 0);
            options.Guides = Gh1Persistent.Read(wireds[7], 0);
            return options;
        }

        /// <summary>The options held by stored Quad Remesh parameters.</summary>
        private static Options FromParameters(Rhino.Geometry.QuadRemeshParameters parameters)
        {
            // The symmetry axes None, X, Y and Z become 0 to 3, and any other value throws.
            int symmetry;
            switch (parameters.SymmetryAxis)
            {
                case Rhino.Geometry.QuadRemeshSymmetryAxis.None:
                    symmetry = 0;
                    break;
                case Rhino.Geometry.QuadRemeshSymmetryAxis.X:
                    symmetry = 1;
                    break;
                case Rhino.Geometry.QuadRemeshSymmetryAxis.Y:
                    symmetry = 2;
                    break;
                case Rhino.Geometry.QuadRemeshSymmetryAxis.Z:
                    symmetry = 3;
                    break;
                default:
                    throw new MigrationException("The Grasshopper 1 Quad Remesh settings combine several symmetry axes, which Grasshopper 2 does not.");
            }

            // The edge length is copied as stored, so Migrate uses length mode only when that
            // length is above zero.
            return new Options
            {
                Count = parameters.TargetQuadCount,
                Length = parameters.TargetEdgeLength,
                AdaptiveSize = parameters.AdaptiveSize,
                AdaptiveCount = parameters.AdaptiveQuadCount,
                HardEdges = parameters.DetectHardEdges,
                Edges = parameters.PreserveMeshArrayEdgesMode,
                Symmetry = symmetry,
                Guides = parameters.GuideCurveInfluence
            };
        }

        // The id of the Grasshopper 1 Quad Remesh Settings component.
        private static readonly Guid SettingsComponentId = new Guid("27be41c6-50f8-4021-800d-ae8f9883640a");

        /// <summary>
        /// Settings in the form Migrate applies them. Wired pairs each Grasshopper 1 settings input
        /// that has a source with the Grasshopper 2 input index it feeds.
        /// </summary>
        private sealed class Options
        {
            public int Count;
            public double Length;
            public double AdaptiveSize;
            public bool AdaptiveCount;
            public bool HardEdges;
            public int Edges;
            public int Symmetry;
            public int Guides;
            public readonly List<(IGH_Param Param, int Input)> Wired = new List<(IGH_Param, int)>();
        }
    }
}
