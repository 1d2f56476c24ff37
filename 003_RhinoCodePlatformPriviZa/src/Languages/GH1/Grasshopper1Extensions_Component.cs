using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace RhinoCodePlatform.PriviZa.Languages.GH1;

/// <summary>
/// Provide useful extensions methods for <see cref="GH_Component"/>.
/// </summary>
public static class Grasshopper1Extensions_Component
{
    /// <summary>
    /// Get the bounding box for all previews in the component.
    /// </summary>
    public static BoundingBox GetClipBox(this GH_Component component)
    {
        var bbox = BoundingBox.Empty;
        foreach (var param in component.Params)
        {
            // Output params always count; input params count only when they hold local (internal)
            // data, since wired inputs show data drawn elsewhere.
            if (GH_ParamKind.input != param.Kind || GH_ParamData.local == param.DataType)
            {
                if (param is IGH_PreviewObject { IsPreviewCapable: true, Hidden: false } preview)
                {
                    // Union with an empty box keeps the other box, so a component with nothing to
                    // preview returns BoundingBox.Empty.
                    bbox.Union(preview.ClippingBox);
                }
            }
        }
        return bbox;
    }
    
    /// <summary>
    /// Draw all viewport wires for components that implements <see cref="IGH_PreviewObject"/>.
    /// </summary>
    public static void DrawViewportWires(this GH_Component component, IGH_PreviewArgs args)
    {
        foreach (var param in component.Params)
        {
            if (GH_ParamKind.input != param.Kind || GH_ParamData.local == param.DataType)
            {
                if (param is IGH_PreviewObject { IsPreviewCapable: true, Hidden: false } preview)
                {
                    preview.DrawViewportWires(args);
                }
            }
        }
    }
    
    /// <summary>
    /// Draw all viewport meshes for components that implements <see cref="IGH_PreviewObject"/>.
    /// </summary>
    public static void DrawViewportMeshes(this GH_Component component, IGH_PreviewArgs args)
    {
        foreach (var param in component.Params)
        {
            if (GH_ParamKind.input != param.Kind || GH_ParamData.local == param.DataType)
            {
                if (param is IGH_PreviewObject { IsPreviewCapable: true, Hidden: false } preview)
                {
                    preview.DrawViewportMeshes(args);
                }
            }
        }
    }

    /// <summary>
    /// Retrieves the number of iterations required for a <see cref="GH_Component"/>, by considering,
    /// for all input params, the item count or branch count of the input params.
    /// </summary>
    public static int IterationGuesstimate(this GH_Component component)
    {
        var inputs = new (IGH_Structure Structure, GH_ParamAccess Access)[component.Params.Input.Count];
        for (var i = 0; i < inputs.Length; i++)
            inputs[i] = new(component.Params.Input[i].VolatileData, component.Params.Input[i].Access);
        
        return IterationGuesstimate(inputs);
    }

    /// <summary>
    /// Counts the parameters per access kind first, then picks the rule from those counts.
    /// </summary>
    private static int IterationGuesstimate(params (IGH_Structure Structure, GH_ParamAccess Access)[] inputs)
    {
        var itemCount = 0;
        var listCount = 0;
        var treeCount = 0;

        foreach (var input in inputs)
        {
            switch (input.Access)
            {
                case GH_ParamAccess.item:
                    ++itemCount;
                    break;
                case GH_ParamAccess.list:
                    ++listCount;
                    break;
                case GH_ParamAccess.tree:
                    ++treeCount;
                    break;
            }
        }

        // item, item
        if (itemCount == 0 && listCount == 0)
            return 1;

        // item, list
        //       list
        //       tree
        if (itemCount == 0)
        {
            var listLength = 0;
            foreach (var (structure, access) in inputs)
            {
                if (access == GH_ParamAccess.list)
                    listLength = Math.Max(listLength, structure.PathCount);
            }
            return listLength;
        }

        // item, list
        //       tree
        //       item

        // list, list
        //       tree
        //       item

        // tree, tree
        //       item
        {
            // Tree inputs are left out; the number of branch rounds is the largest branch count of
            // the item and list inputs.
            var cmax = 0;
            foreach (var (structure, access) in inputs)
            {
                if (access == GH_ParamAccess.tree)
                    continue;

                cmax = Math.Max(cmax, structure.PathCount);
            }

            // Note, item, item scenario are aleady taken care of
            var total = 0;
            for (var bid = 0; bid < cmax; ++bid)
            {
                var count = 1;

                foreach (var (branch, access) in inputs)
                {
                    if (access != GH_ParamAccess.item)
                        continue;

                    // Empty item inputs are skipped, so they add no count for any branch round.
                    if (branch.PathCount == 0)
                        continue;

                    // Inputs with fewer branches reuse their last branch, matching how shorter
                    // data is extended.
                    var set = branch.get_Branch(Math.Min(bid, branch.PathCount - 1));
                    // Each branch round costs its longest item branch: branches of 2 and 4 items,
                    // then 3, give 4 + 3 = 7.
                    count = Math.Max(count, set.Count);
                }

                total += count;
            }

            // Never below 1, even when every input holds no branches.
            return Math.Max(total, 1);
        }
    }
}
