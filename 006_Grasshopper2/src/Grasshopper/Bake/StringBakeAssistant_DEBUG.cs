/*
 * Turns string items into Rhino layers named by the string and stamps each new layer's user
 * dictionary with a bake key, so later calls can find those layers again. Add creates the layer
 * with a default colour, or with a colour from the item's metadata. Replace renames and recolours
 * every layer whose stored key equals the given key, then also runs Add. Clean deletes layers
 * whose stored key matches a process name and id, except those whose ids are in a keep set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using Grasshopper2.Eto.Drawing;

using Rhino;

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace Grasshopper2.Bake
{
    /// <summary>
    /// Bakes other Strings as <see cref="Rhino.DocObjects.Layer"/>
    /// <para>Don't use this one! This is internal debug tool only.</para>
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class StringBakeAssistant_DEBUG : IBakeAssistant
    {
        //Constructors
        /// <summary>
        /// Create a new <see cref="StringBakeAssistant_DEBUG"/>.
        /// <para>This is meant for internal use.</para>
        /// </summary>
        /// <param name="document"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public StringBakeAssistant_DEBUG(RhinoDoc document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        //Properties
        /// <summary>Document this <see cref="IBakeAssistant"/> will bake to.</summary>
        public RhinoDoc Document { get; }


        //Interface Implementation
        IEnumerable<string> IBakeAssistant.Add(BakeKey key, IPear pear, Rhino.DocObjects.ObjectAttributes attributes)
        {
            // Add is an iterator, so the layer is only created once the caller enumerates the
            // result. Items that are not strings yield nothing.
            if (pear.Item is string name)
            {
                // Blank or whitespace-only names produce no layer and no id.
                if (string.IsNullOrWhiteSpace(name)) { yield break; }

                System.Drawing.Color colour = OpenColor.Pink8.ToGdi(); //A nice default colour

                //Adjust colour if there is a colour in the Meta Tags
                if (!pear.Meta.IsNullOrEmpty() && pear.Meta.TryGet(StandardNames.Display.Colour, StandardNames.Display.Color, out Grasshopper2.Types.Colour.Colour meta_colour))
                {
                    // A colour in the metadata overrides the default. Both spellings of the colour
                    // tag are tried.
                    colour = meta_colour.ToEto().ToGdi();
                }

                //Add the new layer
                int layer_index = Document.Layers.Add(name, colour);
                // A negative index means Rhino did not add the layer, so no id is returned.
                if (layer_index < 0) { yield break; }

                var layer = Document.Layers.FindIndex(layer_index);
                if (layer is null) { yield break; }

                // Storing the key on the layer is what lets Replace and Clean find it later.
                key.AssignToDictionary(layer.UserDictionary);
                yield return layer.Id.ToString();
            }
        }
        IEnumerable<string> IBakeAssistant.Replace(BakeKey key, IPear pear, Rhino.DocObjects.ObjectAttributes attributes)
        {
            //Get the string value
            if (pear.Item is string name)
            {
                foreach (var layer in Document.Layers)
                {
                    // Only layers whose stored key reads back as valid and equals this key are
                    // updated. Several matching layers each yield their id.
                    if (BakeKey.HarvestFromDictionary(layer.UserDictionary, out var old_key) == BakeDataState.Valid && old_key == key)
                    {
                        layer.Name = name;
                        if (!pear.Meta.IsNullOrEmpty() && pear.Meta.TryGet(StandardNames.Display.Colour, StandardNames.Display.Color, out Grasshopper2.Types.Colour.Colour meta_colour))
                        {
                            layer.Color = meta_colour.ToEto().ToGdi();
                        }
                        yield return layer.Id.ToString();
                    }
                }
            }

            //Add the new layer
            foreach (var guid in (this as IBakeAssistant).Add(key, pear, attributes))
            {
                // Add runs even when matching layers were updated, so a new layer can be created
                // alongside them.
                yield return guid;
            }
        }

        int IBakeAssistant.Clean(string processName, Guid processId, HashSet<string> doNotRemove)
        {
            // Ids are gathered first and deleted only after the loop, so the layer table is not
            // changed while it is being enumerated.
            List<Guid> remove = new List<Guid>();

            foreach (var layer in Document.Layers)
            {
                // Keep-set entries are compared against Layer.Id.ToString(), the same form Add and
                // Replace yield.
                if (doNotRemove.Contains(layer.Id.ToString())) { continue; }

                if (BakeKey.HarvestFromDictionary(layer.UserDictionary, out var key) == BakeDataState.Valid && processName == key.ProcessName && processId == key.ProcessGuid) { remove.Add(layer.Id); }
            }

            int count = 0;
            foreach (Guid guid in remove)
            {
                // Only successful deletions are counted. If three layers match and one delete
                // fails, the method returns 2.
                if (Document.Layers.Delete(guid, quiet: true)) { count += 1; }
            }
            return count;
        }
    }
}
