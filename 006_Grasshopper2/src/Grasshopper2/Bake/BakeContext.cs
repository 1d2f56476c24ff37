/*
 * Writes data items into a live Rhino document or a 3dm file as geometry objects, tagging each
 * with a BakeKey in its user dictionary so a later run can find and replace it. Each constructor
 * first snapshots the target's objects whose stored key is still valid into a pool of parallel id
 * and key arrays. BakeTree and BakeObject then walk the items and look up a type assistant per
 * item type. They call BakeInternal, which converts each item to geometry, settles attributes
 * through SpecificAttributes, and then either adds new objects or replaces pooled ones with a
 * matching key. Static helpers list tagged objects by bake state and create the layers a bake will
 * refer to.
 */
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Types.Assistant;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper2.Bake
{
    /// <summary>
    /// Bakes data into either a Rhino document or a 3dm file,
    /// and keeps track of previously baked objects so they can be replaced.
    /// </summary>
    public sealed class BakeContext
    {
        /// <summary>
        /// Parallel arrays: the object with id _poolIds[i] carried key _poolKeys[i] when the
        /// context was built; objects baked afterwards are not added, so Replace only sees what
        /// existed at construction.
        /// </summary>
        private readonly Guid[] _poolIds;
        private readonly BakeKey[] _poolKeys;
        private readonly List<string> _ids = new List<string>();

        /// <summary>
        /// When no attributes are passed, the document's default attributes are used; the private
        /// constructor runs first, so FallbackAttributes exists before the user pattern is applied
        /// to it and the pool is read.
        /// </summary>
        public BakeContext(string name, Guid id, RhinoDoc document, ObjectAttributes attributes = null, UserPattern user = default, MetaPattern meta = default)
            : this(name, id, attributes ?? document.CreateDefaultAttributes(), user, meta)
        {
            TargetDocument = document;
            user.AssignToAttributes(FallbackAttributes, document);

            var ids = new List<Guid>(document.Objects.Count);
            var keys = new List<BakeKey>(document.Objects.Count);
            FillPool(document, ids, keys);
            _poolIds = ids.ToArray();
            _poolKeys = keys.ToArray();
        }
        /// <summary>
        /// Same flow as the document constructor, except that a null file is rejected and fresh
        /// ObjectAttributes serve as the fallback.
        /// </summary>
        public BakeContext(string name, Guid id, File3dm file, ObjectAttributes attributes = null, UserPattern user = default, MetaPattern meta = default)
            : this(name, id, attributes ?? new ObjectAttributes(), user, meta)
        {
            TargetFile3dm = file ?? throw new ArgumentNullException(nameof(file));
            user.AssignToAttributes(FallbackAttributes, file);

            var ids = new List<Guid>(file.Objects.Count);
            var keys = new List<BakeKey>(file.Objects.Count);
            FillPool(file, ids, keys);
            _poolIds = ids.ToArray();
            _poolKeys = keys.ToArray();
        }
        private BakeContext(string processName, Guid processGuid, ObjectAttributes attributes, UserPattern userPattern, MetaPattern metaPattern)
        {
            ProcessName = processName ?? string.Empty;
            ProcessGuid = processGuid;
            UserPattern = userPattern;
            MetaPattern = metaPattern;
            FallbackAttributes = attributes;
        }

        public string ProcessName { get; }
        public Guid ProcessGuid { get; }

        /// <summary>
        /// Builds a new context instead of changing this one, so the pool is read again from the
        /// target and the user pattern is applied again to the same fallback attributes.
        /// </summary>
        public BakeContext WithProcess(string newProcessName, Guid newProcessGuid)
        {
            if (TargetDocument != null)
                return new BakeContext(newProcessName, newProcessGuid, TargetDocument, FallbackAttributes, UserPattern, MetaPattern);
            if (TargetFile3dm != null)
                return new BakeContext(newProcessName, newProcessGuid, TargetFile3dm, FallbackAttributes, UserPattern, MetaPattern);

            throw new InvalidOperationException("Bake context has neither a target document nor a target file.");
        }

        public RhinoDoc TargetDocument { get; }
        public File3dm TargetFile3dm { get; }

        /// <summary>
        /// Only objects graded Valid are pooled, meaning their stored object id matches their own
        /// id and their stored geometry CRC still matches, so objects edited since baking are never
        /// picked for replacement.
        /// </summary>
        private static void FillPool(RhinoDoc document, List<Guid> ids, List<BakeKey> keys)
        {
            foreach (RhinoObject obj in document.Objects)
            {
                if (BakeKey.HarvestFromObject(obj, out var key) == BakeDataState.Valid)
                {
                    keys.Add(key);
                    ids.Add(obj.Id);
                }
            }
        }
        private static void FillPool(File3dm document, List<Guid> ids, List<BakeKey> keys)
        {
            foreach (File3dmObject obj in document.Objects)
            {
                if (BakeKey.HarvestFromObject(obj, out var key) == BakeDataState.Valid)
                {
                    keys.Add(key);
                    ids.Add(obj.Id);
                }
            }
        }

        public ObjectAttributes FallbackAttributes { get; }

        /// <summary>
        /// Attributes are layered: the fallback first, then MetaPattern changes driven by the
        /// item's meta data for whichever target is set, then the type assistant's own changes when
        /// it supports baking; a null from the assistant keeps the attributes of the step before.
        /// </summary>
        public ObjectAttributes SpecificAttributes(IPear pear)
        {
            var attributes = FallbackAttributes;
            if (TargetDocument != null)
                attributes = MetaPattern.ModifyAttributes(FallbackAttributes, TargetDocument, Pear.TryMeta(pear));
            else if (TargetFile3dm != null)
                attributes = MetaPattern.ModifyAttributes(FallbackAttributes, TargetFile3dm, Pear.TryMeta(pear));

            var assistant = TypeAssistantServer.FindByType(pear.Type);
            if (assistant != null && assistant.ZupportsBake)
            {
                if (TargetDocument != null)
                    attributes = assistant.ModifyBakeAttributes(pear, TargetDocument, attributes) ?? attributes;
                else if (TargetFile3dm != null)
                    attributes = assistant.ModifyBakeAttributes(pear, TargetFile3dm, attributes) ?? attributes;
            }
            return attributes;
        }

        public UserPattern UserPattern { get; }
        public MetaPattern MetaPattern { get; }

        public string[] BakeIdentifiers => _ids.ToArray();

        /// <summary>
        /// Bakes one item, always in Add mode; a null item, a missing assistant or one that does
        /// not support baking gives an empty array. The key has no indices, and because
        /// AssignToDictionary writes indices only when twig and item are both non-negative, the
        /// objects carry just the process name and guid.
        /// </summary>
        public string[] BakeObject(IPear pear)
        {
            if (pear == null)
                return Array.Empty<string>();

            var assistant = TypeAssistantServer.FindByType(pear.Type);
            if (assistant == null)
                return Array.Empty<string>();
            if (!assistant.ZupportsBake)
                return Array.Empty<string>();

            var key = new BakeKey(ProcessName, ProcessGuid, -1, -1, -1);
            return ArrayEx.Convert<Guid, string>(BakeInternal(pear, assistant, key, BakeUpdateMode.Add), i => i.ToString());
        }

        /// <summary>
        /// Each key uses the twig position t and the leaf position i; null leaves are skipped but
        /// still counted, so an item keeps its key as long as its position holds, which is what
        /// lets Update mode find the object baked for it before.
        /// </summary>
        public string[] BakeTree(ITree tree, BakeUpdateMode mode)
        {
            if (tree == null || tree.PathCount == 0 || tree.ItemCount == 0)
                return Array.Empty<string>();

            var result = new List<string>();
            var cachedType = typeof(GrasshopperCorePlugin);
            ITypeAssistant cachedAssistant = null;

            for (int t = 0; t < tree.PathCount; t++)
            {
                var twig = tree.Twigs[t];
                if (twig.ItemCount == 0)
                    continue;

                for (int i = 0; i < twig.LeafCount; i++)
                {
                    if (twig.NullAt(i))
                        continue;

                    var pear = twig[i];
                    ITypeAssistant assistant;
                    if (pear.Type == cachedType)
                        assistant = cachedAssistant;
                    else
                    {
                        assistant = TypeAssistantServer.FindByType(pear.Type);
                        cachedType = pear.Type;
                        cachedAssistant = assistant;
                    }

                    if (assistant != null && assistant.ZupportsBake)
                    {
                        var key = new BakeKey(ProcessName, ProcessGuid, t, i, -1);
                        foreach (var id in BakeInternal(pear, assistant, key, mode))
                            result.Add(id.ToString());
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Each geometry piece gets its own part index: an item that converts to three pieces is
        /// baked under one twig and item with parts 0, 1 and 2. A mode other than Add or Update
        /// bakes nothing.
        /// </summary>
        private Guid[] BakeInternal(IPear pear, ITypeAssistant typeAssistant, BakeKey key, BakeUpdateMode mode)
        {
            if (pear == null)
                return Array.Empty<Guid>();
            if (typeAssistant == null || !typeAssistant.ZupportsBake)
                return Array.Empty<Guid>();

            var converted = typeAssistant.ToGeometry(pear);
            // Null pieces are dropped before counting, so a group is made only when at least two
            // real pieces remain.
            var geometry = converted == null ? null : ArrayEx.RemoveAll(converted.ToArray(), g => g is null);
            if (ArrayEx.IsNullOrEmpty(geometry))
                return Array.Empty<Guid>();

            var attributes = SpecificAttributes(pear);
            // The attributes are duplicated before joining a new group, so the group membership
            // stays on this item's copy rather than on the instance SpecificAttributes returned.
            if (geometry.Length > 1)
            {
                attributes = attributes.Duplicate();
                if (TargetDocument != null)
                    attributes.AddToGroup(TargetDocument.Groups.Add());
                else if (TargetFile3dm != null)
                    attributes.AddToGroup(TargetFile3dm.AllGroups.AddGroup());
            }

            if (TargetDocument != null)
                attributes = typeAssistant.ModifyBakeAttributes(pear, TargetDocument, attributes) ?? attributes;
            else if (TargetFile3dm != null)
                attributes = typeAssistant.ModifyBakeAttributes(pear, TargetFile3dm, attributes) ?? attributes;

            var ids = new List<Guid>();
            for (int i = 0; i < geometry.Length; i++)
            {
                // A piece that is the item's own object is duplicated, so the baked object and the
                // item do not share one instance.
                if (ReferenceEquals(geometry[i], pear.Item))
                    geometry[i] = geometry[i].Duplicate();

                var partKey = key.WithPart(i);
                switch (mode)
                {
                    case BakeUpdateMode.Add:
                        foreach (var id in Add(geometry[i], attributes, partKey))
                            ids.Add(id);
                        break;
                    case BakeUpdateMode.Update:
                        foreach (var id in Replace(geometry[i], attributes, partKey))
                            ids.Add(id);
                        break;
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Writes the key plus the new object's id and geometry CRC into its user dictionary, which
        /// makes HarvestFromObject grade it Valid on a later run; yields nothing when the add
        /// returns an empty id.
        /// </summary>
        private IEnumerable<Guid> Add(GeometryBase geometry, ObjectAttributes attributes, BakeKey key)
        {
            var id = Guid.Empty;
            if (TargetDocument != null)
            {
                id = TargetDocument.Objects.Add(geometry, attributes);
                var obj = TargetDocument.Objects.FindId(id);
                if (obj != null)
                    key.AssignToObject(obj, true, true);
            }
            else if (TargetFile3dm != null)
            {
                id = TargetFile3dm.Objects.Add(geometry, attributes);
                var obj = TargetFile3dm.Objects.FindId(id);
                if (obj != null)
                    key.AssignToObject(obj, true, true);
            }

            if (id == Guid.Empty)
                yield break;
            yield return id;
        }

        /// <summary>
        /// Uses the first pool entry whose key matches. In a document the object is replaced in
        /// place, so it keeps its id, and its attributes and key are rewritten; if that replace
        /// fails, the search continues to later entries. In a file the old object is deleted and a
        /// new one added, so a different id comes back. Without a matching entry nothing is
        /// yielded, so Update never creates new objects.
        /// </summary>
        private IEnumerable<Guid> Replace(GeometryBase geometry, ObjectAttributes attributes, BakeKey key)
        {
            var id = Guid.Empty;
            for (int i = 0; i < _poolKeys.Length; i++)
            {
                if (!key.Equals(_poolKeys[i]))
                    continue;

                if (TargetDocument != null)
                {
                    if (!TargetDocument.Objects.Replace(_poolIds[i], geometry, true))
                        continue;

                    var obj = TargetDocument.Objects.FindId(_poolIds[i]);
                    if (obj == null)
                        break;

                    id = _poolIds[i];
                    obj.Attributes = attributes;
                    key.AssignToObject(obj, true, true);
                    break;
                }
                if (TargetFile3dm != null)
                {
                    TargetFile3dm.Objects.Delete(_poolIds[i]);
                    id = TargetFile3dm.Objects.Add(geometry, attributes);
                    var obj = TargetFile3dm.Objects.FindId(id);
                    if (obj == null)
                        break;

                    key.AssignToObject(obj, true, true);
                    break;
                }
            }

            if (id == Guid.Empty)
                yield break;
            yield return id;
        }

        /// <summary>
        /// Deleted objects, grips, phantoms, instance definition objects and reference objects are
        /// left out; hidden and locked objects are included.
        /// </summary>
        public static IEnumerable<(BakeKey, RhinoObject)> FindBakedObjects(RhinoDoc doc, BakeDataState state = BakeDataState.Valid)
        {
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

            foreach (var obj in doc.Objects.GetObjectList(settings))
            {
                var objState = BakeKey.HarvestFromObject(obj, out var key);
                // None is tested on its own and matches only when None is asked for; any other
                // state is yielded when the requested value holds all of its flag bits, so a
                // combined value returns several kinds of object.
                if (objState == BakeDataState.None ? state == BakeDataState.None : state.HasFlag(objState))
                    yield return (key, obj);
            }
        }
        /// <summary>
        /// Mirrors the document overload's enumerator settings by skipping instance definitions,
        /// grips, phantoms and deleted objects by hand.
        /// </summary>
        public static IEnumerable<(BakeKey, File3dmObject)> FindBakedObjects(File3dm doc, BakeDataState state = BakeDataState.Valid)
        {
            foreach (File3dmObject obj in doc.Objects)
            {
                switch (obj.Geometry.ObjectType)
                {
                    case ObjectType.InstanceDefinition:
                    case ObjectType.Grip:
                    case ObjectType.Phantom:
                        break;

                    default:
                        if (obj.IsDeleted)
                            break;

                        var objState = BakeKey.HarvestFromObject(obj, out var key);
                        if (objState == BakeDataState.None ? state == BakeDataState.None : state.HasFlag(objState))
                            yield return (key, obj);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates, ahead of a bake, every layer its attributes may point at: layer 0, the fallback
        /// layer index, the user pattern's layer and, when the meta pattern uses layers, each layer
        /// name or index in the items' meta data.
        /// </summary>
        public static void EnsureLayers(ITree tree, RhinoDoc document, ObjectAttributes fallbackAttributes = null, UserPattern user = default, MetaPattern meta = default)
        {
            void EnsureLayerIndex(int layerIndex)
            {
                layerIndex = layerIndex.Clip(0, 1000);
                // For example, with layers 0 to 2 present and index 5 wanted, the loop adds layers
                // 3, 4 and 5, then stops.
                if (document.Layers.FindIndex(layerIndex) == null)
                {
                    // Layers are added until an add reaches or passes the wanted index, or an
                    // add fails.
                    int added;
                    do { added = document.Layers.Add(); } while (added >= 0 && added < layerIndex);
                }
            }
            void EnsureLayerName(string pathOrName)
            {
                if (document.Layers.FindFlexible(pathOrName) < 0)
                    document.Layers.AddPath(pathOrName);
            }

            EnsureLayerIndex(0);
            if (fallbackAttributes != null)
                EnsureLayerIndex(fallbackAttributes.LayerIndex);
            if (!string.IsNullOrWhiteSpace(user.Layer))
                EnsureLayerName(user.Layer);

            if (meta.UseLayer)
            {
                foreach (var pear in tree.NonNullPears)
                {
                    if (!Pear.HasMeta(pear))
                        continue;

                    // A string layer value is tried first; an integer is used only when no string
                    // is stored under that meta name.
                    if (pear.Meta.Get<string>(Grasshopper2.Data.Meta.StandardNames.Rhino.Layer, out var layerName))
                        EnsureLayerName(layerName);
                    else if (pear.Meta.Get<int>(Grasshopper2.Data.Meta.StandardNames.Rhino.Layer, out var layerIndex))
                        EnsureLayerIndex(layerIndex);
                }
            }
        }
        /// <summary>
        /// Same plan for a 3dm file, but an empty layer table first gets a black layer named
        /// Default, layers added for a missing index are named after the current table count (three
        /// layers gain Layer 3, then Layer 4), and names go to AddFlexible without a prior lookup.
        /// </summary>
        public static void EnsureLayers(ITree tree, File3dm file, ObjectAttributes fallbackAttributes = null, UserPattern user = default, MetaPattern meta = default)
        {
            void EnsureLayerIndex(int layerIndex)
            {
                layerIndex = layerIndex.Clip(0, 1000);
                if (file.AllLayers.FindIndex(layerIndex) == null)
                {
                    int added;
                    do { added = file.AllLayers.AddLayer($"Layer {file.AllLayers.Count}", Grasshopper2.Eto.Drawing.OpenColor.Blue9.ToGdi()); } while (added >= 0 && added < layerIndex);
                }
            }
            void EnsureLayerName(string pathOrName)
            {
                file.AllLayers.AddFlexible(pathOrName);
            }

            if (file.AllLayers.Count == 0)
                file.AllLayers.AddDefaultLayer("Default", Color.Black);
            if (fallbackAttributes != null)
                EnsureLayerIndex(fallbackAttributes.LayerIndex);
            if (!string.IsNullOrWhiteSpace(user.Layer))
                EnsureLayerName(user.Layer);

            if (meta.UseLayer)
            {
                foreach (var pear in tree.NonNullPears)
                {
                    if (!Pear.HasMeta(pear))
                        continue;

                    if (pear.Meta.Get<string>(Grasshopper2.Data.Meta.StandardNames.Rhino.Layer, out var layerName))
                        EnsureLayerName(layerName);
                    else if (pear.Meta.Get<int>(Grasshopper2.Data.Meta.StandardNames.Rhino.Layer, out var layerIndex))
                        EnsureLayerIndex(layerIndex);
                }
            }
        }
    }
}
