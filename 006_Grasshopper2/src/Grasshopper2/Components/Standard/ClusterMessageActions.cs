/*
 * Supplies the menu actions for looping clusters: attaching a loop repeat pin, and switching
 * single inputs to for-each access. StandardLoopingActions offers only the actions that still
 * apply, and each action records an undo step.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.Components.Standard
{
    [SuppressMessage("Style", "IDE0019: Use pattern matching")]
    internal static class ClusterMessageActions
    {
        #region Grasshopper2.Components.Loop
        [UiName("Add Looping Pin")]
        [UiInfo("Attach a looping pin to this cluster.")]
        public static void AttachPin(IDocumentObject obj, Message msg)
        {
            if (obj is Cluster cluster)
            {
                // Returns early if a repeat pin exists. The new pin starts at 3, is dropped 30
                // units above the cluster's top centre and pinned at index 0; both steps share one
                // ActionList, so a single undo record covers them.
                cluster.Pins.GetPin(LoopRepeatPin.Id, out var pin);
                if (pin != null)
                    return;

                var value = new LoopRepeatPin();
                value.Set(3);

                var doc = cluster.Document;
                var root = cluster.Document;
                var actions = new ActionList();
                doc?.Methods.DropObject(value, cluster.Attributes.Bounds.MiddleTop.Move(0.0f, -30.0f), actions);
                Pins.Pin(value, cluster, 0, actions);
                cluster.AddUndoRecord(actions.ToRecord(new VerbNoun("Attach", "Looping Pin")));
                root?.Solution.Start();
            }
        }
        #endregion

        public static void MakeInputForEach(Cluster cluster, int index)
        {
            var input = cluster.Parameters.Input(index);
            // LoopAccess reads as 2 when unset; only inputs at 2 are switched, to 0, so repeat
            // calls do nothing.
            var entry = input.CustomValues.Get("LoopAccess", 2);
            if (entry != 2)
                return;

            cluster.AddUndoRecord(
                new VerbNoun("Loop", "For Each"),
                new CustomValueAction(input, "LoopAccess", Effects.ExpireSolution));

            input.CustomValues.Set("LoopAccess", 0);

            // Expiring and restarting happen only for clusters that run as a loop.
            if (cluster.LoopSolution)
            {
                input.Expire();
                cluster.Document?.Solution.Start();
            }
        }

        public static MessageAction[] StandardLoopingActions(Cluster cluster, Loop loop)
        {
            var ma = new List<MessageAction>();

            cluster.Pins.GetPin(LoopRepeatPin.Id, out var pin);
            if (pin is null)
                ma.Add(new MessageAction(AttachPin));

            for (int i = 0; i < cluster.Parameters.InputCount; i++)
            {
                var input = cluster.Parameters.Input(i);
                var entry = input.CustomValues.Get("LoopAccess", 2);

                if (entry == 2)
                {
                    // A C# for-loop variable is shared by all iterations, so without this copy
                    // every action would see i's final value.
                    int copy = i; // CLOSURE RULES!
                    ma.Add(new MessageAction(
                        (obj, m) => MakeInputForEach(cluster, copy),
                        $"Loop Input {i + 1}",
                        $"Turn the {(i + 1).ToEnglishOrdinal()} input into a for-each looping input."));
                }
            }

            return ma.ToArray();
        }
    }
}
