/*
 * Binds a workspace description to four edge drop zones and a set of floating zones, and can later
 * put a fresh view model into the control that shows one node. LoadWorkspace fills the
 * FloatingDropZones map, so UpdateData can only reach floating zones after a load. Both paths turn
 * data nodes into view models through DataNodeViewModel.NodeToModel, and UpdateData hands the swap
 * to DataNodeViewModel.ReplaceContext.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino.Toolbars.IO;
using Rhino.Toolbars.IO.Structures;
using Rhino.Toolbars.Virtual;

namespace Rhino.Toolbars.Assemblers
{
    internal class UIAssembler
    {
        private HorizontalDropZone TopDropZone { get; set; }
        private HorizontalDropZone BottomDropZone { get; set; }
        private VerticalDropZone LeftDropZone { get; set; }
        private VerticalDropZone RightDropZone { get; set; }
        /// <summary>
        /// Keyed by each floating node's Id, and rebuilt from scratch by every LoadWorkspace call.
        /// </summary>
        private Dictionary<Guid, FloatingDropZone> FloatingDropZones { get; } = new Dictionary<Guid,FloatingDropZone>();
        public UIAssembler(VerticalDropZone leftDropZone, VerticalDropZone rightDropZone, HorizontalDropZone topDropZone, HorizontalDropZone bottomDropZone)
        {
            TopDropZone = topDropZone;
            BottomDropZone = bottomDropZone;
            LeftDropZone = leftDropZone;
            RightDropZone = rightDropZone;
        }
        public static bool Render(string filePath)
        {
            AssembledSerialization.TryDeserialize(filePath, out var data);
            return false;
        }

        /// <summary>
        /// Returns false only for null data. An edge zone that is null is skipped and stays empty,
        /// so only zones passed to the constructor receive a DataContext.
        /// </summary>
        public bool LoadWorkspace(WorkspaceData data)
        {
            if (data == null)
                return false;

            if (TopDropZone != null)
                (TopDropZone ??= new HorizontalDropZone()).DataContext = DataNodeViewModel.NodeToModel(data.Top);

            if (BottomDropZone != null)
                (BottomDropZone ??= new HorizontalDropZone()).DataContext = DataNodeViewModel.NodeToModel(data.Bottom);

            if (LeftDropZone != null)
                (LeftDropZone ??= new VerticalDropZone()).DataContext = DataNodeViewModel.NodeToModel(data.Left);

            if (RightDropZone != null)
                (RightDropZone ??= new VerticalDropZone()).DataContext = DataNodeViewModel.NodeToModel(data.Right);

            // Clearing first keeps zones from an earlier workspace from lingering. Null entries
            // are skipped, and a repeated Id keeps the first zone built for it.
            FloatingDropZones.Clear();
            foreach (var child in data.Floating.Values)
            {
                if (child == null)
                    continue;

                var model = DataNodeViewModel.NodeToModel(child);
                var dropZone = new FloatingDropZone { DataContext = model };

                if (!FloatingDropZones.ContainsKey(child.Id)) 
                    FloatingDropZones.Add(child.Id, dropZone);
            }
            return true;
        }

        /// <summary>
        /// Searches Left, Top, Right and Bottom, then the floating zones in map order. The model
        /// goes into the first control that UITraversal.GetAssociatedControl reports, and the
        /// method returns false when no zone reports one.
        /// </summary>
        public bool UpdateData(IToolbarNode data)
        {
            var model = DataNodeViewModel.NodeToModel(data);
            var foundControl = (Control) null;

            if (UITraversal.GetAssociatedControl(model, LeftDropZone, out foundControl))
                return SwapModels(model, foundControl);

            if (UITraversal.GetAssociatedControl(model, TopDropZone, out foundControl))
                return SwapModels(model, foundControl);

            if (UITraversal.GetAssociatedControl(model, RightDropZone, out foundControl))
                return SwapModels(model, foundControl);

            if (UITraversal.GetAssociatedControl(model, BottomDropZone, out foundControl))
                return SwapModels(model, foundControl);

            foreach (var child in FloatingDropZones)
            {
                if (UITraversal.GetAssociatedControl(model, child.Value, out foundControl))
                    return SwapModels(model, foundControl);
            }

            return false;
        }

        /// <summary>
        /// Passes on the result of DataNodeViewModel.ReplaceContext for the found control.
        /// </summary>
        private bool SwapModels(DataNodeViewModel newModel, Control foundControl)
        {
            return DataNodeViewModel.ReplaceContext(foundControl , newModel);
        }
    }
}
