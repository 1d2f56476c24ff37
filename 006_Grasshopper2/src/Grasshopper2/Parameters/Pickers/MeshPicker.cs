/*
 * Lets the user pick mesh objects in one prompt, stores a duplicate of each picked mesh together
 * with metadata holding its object id and attributes, and returns them as a single-branch tree.
 * Get must run before ToTree, and the two private lists stay parallel by index. Dispose switches
 * off and clears the custom display, then redraws the active document.
 */
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Parameters.Pickers;

public sealed class MeshPicker : IDisposable
{
    public MeshPicker(bool allowMultiple)
    {
        AllowMultiple = allowMultiple;
        this._display = new CustomDisplay(AllowMultiple);
    }

    public void Dispose()
    {
        _display.Enabled = false;
        _display.Clear();
        _display.Dispose();
        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
    }

    public string DefaultPrompt => AllowMultiple
        ? "pick one or more meshes to reference."
        : "pick a mesh to reference.";

    public string? Prompt { get; set; }

    public bool AllowMultiple { get; }

    public bool Get()
    {
        GetObject go = new GetObject();
        string prompt = Prompt ?? DefaultPrompt;
        go.SetCommandPrompt(prompt);
        // Pressing Enter with nothing picked is not accepted, so Get returns true only for an
        // object result.
        go.AcceptNothing(false);
        go.EnablePreSelect(true, true);
        go.GeometryFilter = ObjectType.Mesh;

        // A maximum of zero sets no upper limit on how many meshes can be picked.
        GetResult gr = AllowMultiple
            ? go.GetMultiple(minimumNumber: 1, maximumNumber: 0)
            : go.Get();

        if (gr == GetResult.Object)
        {
            foreach (ObjRef objRef in go.Objects())
            {
                Mesh? m = objRef.Mesh();
                if (m is not null)
                {
                    _items.Add(m.DuplicateMesh());
                    _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, objRef.Object().Attributes));
                }
            }

            // This is false when no picked reference yielded a mesh.
            return _items.Count > 0;
        }

        return false;
    }

    public Tree<Mesh?> ToTree()
    {
        Pear<Mesh?>[] pear = new Pear<Mesh?>[_items.Count];
        for (int i = 0; i < _items.Count; i++)
        {
            // Both lists grow together in Get, so index i pairs each mesh with its own metadata.
            pear[i] = Pear<Mesh?>.Create(_items[i], _metas[i]);
        }
        return Garden.TreeFromTwigs(Paths.Zero, new[] { Garden.TwigFromPears(pear) });
    }

    readonly List<Mesh?> _items = [];
    private readonly CustomDisplay _display;
    readonly List<MetaData?> _metas = [];
}
