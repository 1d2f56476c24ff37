/*
 * Bundles a wire callback and a face callback with the pipeline, guises and selection flag they
 * receive when drawn. DisplayCache.Create turns any non-empty array of these into a
 * CallbackDisplayCache.
 */
using System;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Display
{
    internal sealed class DisplayCallArgs
    {
        internal DisplayCallArgs(DisplayPipeline pipeline, Guises guises, bool selected)
        {
            Pipeline = pipeline;
            Guises = guises;
            Selected = selected;
        }

        public DisplayPipeline Pipeline { get; }
        public Guises Guises { get; }
        public bool Selected { get; }
    }

    internal sealed class DisplayCall
    {
        /// <summary>
        /// Either callback is stored as given, including null.
        /// </summary>
        public DisplayCall(Action<DisplayCallArgs> wires, Action<DisplayCallArgs> faces)
        {
            Wires = wires;
            Faces = faces;
        }

        public Action<DisplayCallArgs> Wires { get; }
        public Action<DisplayCallArgs> Faces { get; }
    }
}
