/*
 * Bakes single items or whole data trees into a Rhino document, turning each non-empty item into
 * one or more document objects and returning their identifier strings. BakeTree walks every twig
 * and leaf. For each item it uses a custom bake assistant for the item's type if one can be
 * created; otherwise a type assistant converts the item to geometry, and each geometry piece goes
 * to a shared document assistant. Every baked piece is tagged with a BakeKey built from the
 * process name and guid plus twig, item and part indices, which is how Update mode replaces
 * earlier output before cleaning through each used assistant. Attributes start from
 * FallbackAttributes and are adjusted per item by the MetaPattern, while FindBakedObjects reads
 * keys back off document objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Types.Assistant;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Bake
{
    /// <summary>
    /// Contains bake context such as current document, named parameters for baking, etc.
    /// The context can generate attributes for baking.
    /// </summary>
    public sealed class BakeContext
    {
        readonly List<string> _ids = new List<string>();
        
        /// <summary>
        /// Instantiates a new Bake context using the default document table.
        /// </summary>
        /// <param name="processName">The name of the process that bakes the data. For automated processes like Clusters, an internal name should always be used.</param>
        /// <param name="document">The document to bake into.</param>
        /// <param name="attributes">The initial attributes to use while baking.</param>
        public BakeContext(string processName, Guid processGuid, RhinoDoc document, ObjectAttributes attributes, UserPattern userPattern, MetaPattern metaPattern)
        {
            ProcessName = processName ?? string.Empty;
            ProcessGuid = processGuid;
            Document = document ?? throw new ArgumentNullException(nameof(document));
            UserPattern = userPattern;
            MetaPattern = metaPattern;

            // Layers
            if (attributes == null)
            {
                // A null attributes argument is replaced by the document defaults with the user
                // pattern applied, so FallbackAttributes is never null after construction.
                attributes = document.CreateDefaultAttributes();
                userPattern.AssignToAttributes(attributes, document);
            }
            FallbackAttributes = attributes;
        }

        public string ProcessName { get; }

        public Guid ProcessGuid { get; }

        public BakeContext WithProcess(string newProcessName, Guid newProcessGuid)
        {
            // Because FallbackAttributes is already non-null, the new context shares it and the
            // constructor does not rebuild defaults from the user pattern.
            return new BakeContext(newProcessName, newProcessGuid, Document, FallbackAttributes, UserPattern, MetaPattern);
        }

        /// <summary>
        /// Current Rhino document the active attributes belong to.
        /// </summary>
        public RhinoDoc Document { get; }

        /// <summary>
        /// The default baking mode if no additional meta information is provided or available.
        /// </summary>
        public ObjectAttributes FallbackAttributes { get; }

        /// <summary>
        /// Create bake attributes for a specific data Pear.
        /// Bake attributes use the fallback attributes for most of the process,
        /// and also use color editor data of the data pear.
        /// </summary>
        public ObjectAttributes SpecificAttributes(IPear pear)
        {
            // Computed fresh on each call from the fallback attributes and the pear's own meta
            // data, so two items can bake with different attributes.
            return MetaPattern.ModifyAttributes(FallbackAttributes, Document, pear.Meta);
        }

        /// <summary>
        /// Determines how Rhino Layers are automatically created during baking.
        /// </summary>
        public UserPattern UserPattern { get; }
        
        /// <summary>
        /// Determines how object properties are ordered during baking.
        /// </summary>
        public MetaPattern MetaPattern { get; }

        /// <summary>
        /// The GUIDs for all objects that have been baked.
        /// </summary>
        public IEnumerable<string> BakeIdentifiers
        {
            get
            {
                foreach (string id in _ids) yield return id;
            }
        }

        public string[] BakeObject(IPear pear)
        {
            // Empty items, types without an assistant, and assistants that do not support baking
            // all yield an empty array, never null.
            if (pear.IsEmpty) return new string[0];
            
            TypeAssistantServer.FindBakeAssistantType(pear.Type);

            ITypeAssistant assistant = TypeAssistantServer.FindByType(pear.Type);
            if (assistant == null) return new string[0];
            if (!assistant.ZupportsBake) return new string[0];

            RhinoDocBakeAssistant bakeAssistant = new RhinoDocBakeAssistant(Document);
            // Twig and item are -1 because a lone object has no tree position, and BakeInternal
            // later sets the part index per geometry piece through WithPart.
            BakeKey key = new BakeKey(ProcessName, ProcessGuid, -1, -1, -1);

            return BakeInternal(pear, key, BakeUpdateMode.Add, bakeAssistant, assistant);
        }

        public string[] BakeTree(ITree tree, BakeUpdateMode mode)
        {
            string[] ids = BakeTreeInternal(tree, mode, out IBakeAssistant[] assistants);
            // In Update mode, every assistant used in this run gets the process name, guid and the
            // set of ids just produced for its Clean pass.
            if (mode == BakeUpdateMode.Update)
            {
                HashSet<string> hash = new HashSet<string>(ids);
                foreach (IBakeAssistant assistant in assistants)
                {
                    assistant.Clean(ProcessName, ProcessGuid, hash);
                }
            }
            return ids;
        }

        string[] BakeTreeInternal(ITree tree, BakeUpdateMode mode, out IBakeAssistant[] usedAssistants)
        {
            usedAssistants = null;
            // On this early return usedAssistants holds one document assistant, so BakeTree in
            // Update mode still cleans output left from a previous run.
            if (tree == null || tree.PathCount == 0 || tree.ItemCount == 0)
            {
                // An empty or null tree still returns one document assistant, so Update mode can
                // clean output from a previous run.
                usedAssistants = new IBakeAssistant[] { new RhinoDocBakeAssistant(Document) };
                return new string[0];
            }

            var ids = new List<string>();
            var bakeAssistants = new Dictionary<Type, IBakeAssistant>();

            // Caches custom assistants per exact type, but a type with no custom assistant is not
            // cached, so TryCreateBakeAssistant runs again for every such item.
            IBakeAssistant GetCustomBakeAssistant(Type τ)
            {
                if (bakeAssistants.TryGetValue(τ, out IBakeAssistant assistant)) return assistant;
                assistant = TypeAssistantServer.TryCreateBakeAssistant(τ, Document);
                if (assistant != null)
                {
                    bakeAssistants.Add(τ, assistant);
                    return assistant;
                }
                return null;
            }

            IBakeAssistant initGeometryBakeAssistant = null;
            Type previousPearType = typeof(GrasshopperCorePlugin);
            // Together with previousPearType this is a one-entry cache of the last type lookup, so
            // consecutive items of the same type reuse its result, including a null one.
            ITypeAssistant previousAssistant = null;

            for (int p = 0; p < tree.PathCount; p++)
            {
                ITwig twig = tree.Twigs[p];
                for (int i = 0; i < twig.LeafCount; i++)
                {
                    IPear pear = twig[i];
                    if (pear.IsEmpty) continue;

                    IBakeAssistant bakeAssistant = GetCustomBakeAssistant(pear.Type);
                    if (bakeAssistant != null)
                    {
                        // The key records the twig index p and the leaf index i, with part left at
                        // -1 for the assistant to handle.
                        ids.AddRange(BakeInternal(pear, new BakeKey(ProcessName, ProcessGuid, p, i, -1), mode, bakeAssistant));
                    }
                    else
                    {
                        ITypeAssistant assistant;
                        if (pear.Type == previousPearType)
                        {
                            assistant = previousAssistant;
                        }
                        else
                        {
                            assistant = TypeAssistantServer.FindByType(pear.Type);
                            previousPearType = pear.Type;
                            previousAssistant = assistant;
                        }

                        if (assistant != null && assistant.ZupportsBake)
                        {
                            // The document assistant is created once on first need and stored
                            // under the GeometryBase type, so it appears in usedAssistants and
                            // takes part in cleaning.
                            if (initGeometryBakeAssistant == null)
                            {
                                initGeometryBakeAssistant = new RhinoDocBakeAssistant(Document);
                                bakeAssistants.Add(typeof(GeometryBase), initGeometryBakeAssistant);
                            }

                            ids.AddRange(BakeInternal(pear, new BakeKey(ProcessName, ProcessGuid, p, i, -1), mode, initGeometryBakeAssistant, assistant));
                        }
                    }
                }
            }

            usedAssistants = bakeAssistants.Values.ToArray();
            return ids.ToArray();
        }

        string[] BakeInternal(IPear pear, BakeKey key, BakeUpdateMode mode, IBakeAssistant bakeAssistant, ITypeAssistant typeAssistant)
        {
            // Validate
            if (pear == null || pear.IsEmpty)
                return new string[0];
            if (typeAssistant == null || !typeAssistant.ZupportsBake)
                return new string[0];

            // A null conversion result bakes nothing and falls through to the empty array at the
            // end.
            var geo = typeAssistant.ToGeometry(pear);
            if (geo != null)
            {
                ObjectAttributes attributes = SpecificAttributes(pear);
                // Null pieces are dropped before counting, so only real geometry decides whether
                // grouping is needed.
                GeometryBase[] all = geo.ToArray().RemoveAll(g => g == null);
                // With several pieces, the attributes are duplicated before a new document group
                // is added, so the shared result of SpecificAttributes is not altered; for
                // example, three pieces share one new group as parts 0, 1 and 2.
                if (all.Length > 1)
                {
                    attributes = attributes.Duplicate();
                    attributes.AddToGroup(Document.Groups.Add());
                }
                // The type assistant may return replacement attributes, and a null return keeps
                // the current ones.
                attributes = typeAssistant.ModifyBakeAttributes(pear, Document, attributes) ?? attributes;

                var ids = new List<string>();
                for (int i = 0; i < all.Length; i++)
                {
                    // A piece that is the pear's own item instance is duplicated, so the object
                    // passed on is never the same instance the pear holds.
                    if (ReferenceEquals(all[i], pear.Item)) all[i] = all[i].Duplicate();
                    BakeKey uk = key.WithPart(i);
                    // Only Add and Update bake anything; any other mode leaves ids empty.
                    switch (mode)
                    {
                        case BakeUpdateMode.Add:
                        {
                            foreach (string id in bakeAssistant.Add(uk, Garden.IPear(all[i], null), attributes))
                                if (!string.IsNullOrEmpty(id)) ids.Add(id);
                            break;
                        }
                        
                        case BakeUpdateMode.Update:
                        {
                            foreach (string id in bakeAssistant.Replace(uk, Garden.IPear(all[i], null), attributes))
                                if (!string.IsNullOrEmpty(id)) ids.Add(id);
                        
                            break;
                        }
                    }
                }
                return ids.ToArray();
            }
            return new string[0];
        }
        string[] BakeInternal(IPear pear, BakeKey key, BakeUpdateMode mode, IBakeAssistant bakeAssistant)
        {
            if (pear == null || pear.IsEmpty)
                return new string[0];

            // A custom assistant receives the whole pear without any geometry conversion, and the
            // key is passed on unchanged, keeping part index -1.
            ObjectAttributes attributes = SpecificAttributes(pear);
            var ids = new List<string>();
            switch (mode)
            {
                case BakeUpdateMode.Add:
                {
                    foreach (string id in bakeAssistant.Add(key, pear, attributes))
                        if (!string.IsNullOrEmpty(id)) ids.Add(id);
                    break;
                }
                        
                case BakeUpdateMode.Update:
                {
                    foreach (string id in bakeAssistant.Replace(key, pear, attributes))
                        if (!string.IsNullOrEmpty(id)) ids.Add(id);
                    break;
                }
            }
            return ids.ToArray();
        }

        public static IEnumerable<(BakeKey key, RhinoObject obj)> FindBakedObjects(RhinoDoc doc, BakeDataState state = BakeDataState.Valid)
        {
            // The enumeration includes hidden and locked objects, but excludes deleted objects,
            // instance definition objects, grips, phantoms and reference objects.
            var settings = new ObjectEnumeratorSettings
            {
                IdefObjects = false,
                ActiveObjects = true,
                HiddenObjects = true,
                LockedObjects = true,
                DeletedObjects = false,
                IncludeGrips = false,
                IncludePhantoms = false,
                ReferenceObjects = false
            };
            foreach (RhinoObject obj in doc.Objects.GetObjectList(settings))
            {
                // HarvestFromObject sets key only when it returns Valid, so pairs yielded for
                // other requested states carry a null key.
                BakeDataState s = BakeKey.HarvestFromObject(obj, out BakeKey key);
                // The state is tested as flags, so a caller can combine values to receive, for
                // example, both valid and expired objects in one pass.
                if (state.HasFlag(s)) yield return (key, obj);
            }
        }
    }
}
