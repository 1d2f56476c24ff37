using System;
using System.Collections.Generic;

using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Grasshopper.Parameters.Pickers
{
    /// <summary>
    /// Recreates classic Rhino mesh picking behaviour.
    /// </summary>
    public sealed class MeshPicker : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Meshes and their metas are parallel lists and are always added as a pair.
        /// </summary>
        private readonly CustomDisplay _display;
        private readonly List<Mesh> _items = new List<Mesh>();
        private readonly List<MetaData> _metas = new List<MetaData>();

        #endregion Private fields

        /// <summary>
        /// Initialises a new instance of the <see cref="MeshPicker"/> class.
        /// </summary>
        /// <param name="allowMultiple">If true, allow the user to select more than one mesh.</param>
        public MeshPicker(bool allowMultiple)
        {
            AllowMultiple = allowMultiple;
            _display = new CustomDisplay(AllowMultiple);
        }

        #region Public methods

        /// <inheritdoc />
        public void Dispose()
        {
            _display.Enabled = false;
            _display.Clear();
            _display.Dispose();
            RhinoDoc.ActiveDoc.Redraw(true, true, true, false);
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Gets the default text to use as the command line prompt.
        /// </summary>
        // ReSharper disable once IdentifierTypo
        public string DefaultPrompt
        {
            get
            {
                string objectPrompt = AllowMultiple ? "one or more meshes" : "a mesh";

                // The default prompt starts in lower case, unlike the sentence-cased curve prompt.
                return $"pick {objectPrompt} to reference.";
            }
        }

        /// <summary>
        /// Gets or sets the text to use as the command line prompt.
        /// </summary>
        public string Prompt { get; set; }

        /// <summary>
        /// Gets a value indicating whether multiple meshes can be selected.
        /// </summary>
        public bool AllowMultiple { get; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Prompts the user for mesh picking.
        /// </summary>
        /// <returns>True if at least 1 mesh was collected.</returns>
        public bool Get()
        {
            // Cancel aborts the pick; any other unhandled result repeats the prompt; only Enter,
            // Cancel or a pick ends the call in multiple mode.
            do
            {
                GetObject go = new GetObject();
                string prompt = Prompt ?? DefaultPrompt;
                if (AllowMultiple && _items.Count > 0) prompt += " Or press Enter to accept the current meshes.";

                go.SetCommandPrompt(prompt);
                go.AcceptNothing(true);
                go.EnablePreSelect(true, true);
                go.GeometryFilter = ObjectType.Mesh;

                // Show me the options!!!
                GetResult res = AllowMultiple ? go.GetMultiple(1, 0) : go.Get();
                if (res == GetResult.Cancel) return false;
                if (res == GetResult.Nothing) return (_items.Count > 0);
                if (res == GetResult.Object)
                {
                    foreach (ObjRef objRef in go.Objects())
                    {
                        Mesh mesh = objRef.Mesh();
                        if (mesh == null) continue;

                        // The mesh is duplicated so later edits to the document object do not
                        // alter the collected data.
                        _items.Add(mesh.DuplicateMesh());
                        _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId));
                    }

                    // A completed pick always returns, so multiple mode takes one selection round.
                    return (_items.Count > 0);
                }
            } while (AllowMultiple || _items.Count <= 0);

            return true;
        }

        /// <summary>
        /// Collect all meshes picked using this mesh picker, and turn it into a data tree.
        /// </summary>
        /// <returns>Data tree.</returns>
        public Tree<Mesh> ToTree()
        {
            // The output is one twig at the zero path, pairing each mesh with its meta by index.
            Pear<Mesh>[] pears = new Pear<Mesh>[_items.Count];
            for (int i = 0; i < _items.Count; i++)
                pears[i] = new Pear<Mesh>(_items[i], _metas[i]);

            return Garden.TreeFromTwigs(Paths.Zero, new[] { Garden.TwigFromPears(pears) });
        }

        #endregion Public methods
    }
}
