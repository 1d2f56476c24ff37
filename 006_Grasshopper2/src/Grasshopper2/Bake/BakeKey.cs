/*
 * Identifies one baked object by process name, process guid and twig, item and part indices, and
 * moves that identity in and out of an object's user dictionary. Each key formats itself once at
 * construction, and that text serves as ToString, hash and basis of equality. AssignToObject
 * stores the key with the object's id and a CRC of its geometry, and HarvestFromObject reads them
 * back to grade the object as None, Divorced, Invalid, Expired or Valid.
 */
using Grasshopper2.Extensions;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using System;
using System.Linq;
using System.Text;

namespace Grasshopper2.Bake
{
    /// <summary>
    /// Creates or represents a unique id for geometry objects that were baked by Grasshopper,
    /// and subsequently may be replaced or removed.
    /// </summary>
    public sealed class BakeKey : IEquatable<BakeKey>, IComparable<BakeKey>
    {
        /// <summary>
        /// User dictionary entry names for the key parts, the owning object's id and its geometry
        /// CRC; renaming any of them leaves objects baked earlier unreadable by HarvestFromObject.
        /// </summary>
        public const string BakeObjectGuid = "G2ObjGuid";
        public const string BakeObjectHash = "G2ObjHash";
        public const string BakeProcessName = "G2ProcName";
        public const string BakeProcessGuid = "G2ProcGuid";
        public const string BakeTwigIndex = "G2Twig";
        public const string BakeItemIndex = "G2Item";
        public const string BakePartIndex = "G2Part";

        private readonly string _toString;
        private readonly int _hashCode;

        /// <summary>
        /// An index below zero means unset: Format and AssignToDictionary include twig and item
        /// only when both are at least zero, and part only when it is too. The text and its hash
        /// are computed once, as no field can change.
        /// </summary>
        public BakeKey(string name, Guid guid, int twig, int item, int part)
        {
            ProcessName = name ?? string.Empty;
            ProcessGuid = guid;
            TwigIndex = twig.Clip(-1, int.MaxValue);
            ItemIndex = item.Clip(-1, int.MaxValue);
            PartIndex = part.Clip(-1, int.MaxValue);
            _toString = Format();
            _hashCode = _toString.GetHashCode();
        }

        public static bool operator ==(BakeKey a, BakeKey b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                return false;

            return a.Equals(b);
        }
        public static bool operator !=(BakeKey a, BakeKey b) => !(a == b);

        /// <summary>
        /// Empty means no process name, an empty process guid and no twig index, whatever the item
        /// and part are.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (_toString is null)
                    return true;

                return string.IsNullOrEmpty(ProcessName) && ProcessGuid == Guid.Empty && TwigIndex < 0;
            }
        }
        public string ProcessName { get; }
        public Guid ProcessGuid { get; }
        public int TwigIndex { get; }
        public int ItemIndex { get; }
        public int PartIndex { get; }

        /// <summary>
        /// The With methods return this same instance when nothing changes and a new key otherwise;
        /// WithGuid always builds a new one.
        /// </summary>
        public BakeKey WithGuid(Guid guid)
        {
            return new BakeKey(ProcessName, guid, TwigIndex, ItemIndex, PartIndex);
        }
        public BakeKey WithIndices(int twig, int item, int part)
        {
            if (twig == TwigIndex && item == ItemIndex && part == PartIndex)
                return this;

            return new BakeKey(ProcessName, ProcessGuid, twig, item, part);
        }

        public BakeKey WithTwig(int twig)
        {
            if (twig == TwigIndex)
                return this;

            return new BakeKey(ProcessName, ProcessGuid, twig, ItemIndex, PartIndex);
        }

        public BakeKey WithItem(int item)
        {
            if (item == ItemIndex)
                return this;

            return new BakeKey(ProcessName, ProcessGuid, TwigIndex, item, PartIndex);
        }

        public BakeKey WithPart(int part)
        {
            if (part == PartIndex)
                return this;

            return new BakeKey(ProcessName, ProcessGuid, TwigIndex, ItemIndex, part);
        }

        /// <summary>
        /// The object's own id and its geometry CRC, written as a decimal string, are what
        /// HarvestFromObject later compares to tell Divorced and Expired objects from Valid ones.
        /// </summary>
        public void AssignToObject(RhinoObject obj, bool assignObjectGuid = true, bool assignObjectHash = true)
        {
            var dic = obj.Attributes.UserDictionary;

            AssignToDictionary(dic);
            
            if (assignObjectGuid)
                dic.Set(BakeObjectGuid, obj.Id);
            if (assignObjectHash)
                dic.Set(BakeObjectHash, obj.Geometry.DataCRC(0u).ToString());
        }
        public void AssignToObject(File3dmObject obj, bool assignObjectGuid = true, bool assignObjectHash = true)
        {
            var dic = obj.Attributes.UserDictionary;

            AssignToDictionary(dic);

            if (assignObjectGuid)
                dic.Set(BakeObjectGuid, obj.Id);
            if (assignObjectHash)
                dic.Set(BakeObjectHash, obj.Geometry.DataCRC(0u).ToString());
        }
        public void AssignToDictionary(ArchivableDictionary dictionary)
        {
            // A key without a process guid writes nothing at all, not even its name.
            if (ProcessGuid == Guid.Empty)
                return;

            dictionary.Set(BakeProcessName, ProcessName);
            dictionary.Set(BakeProcessGuid, ProcessGuid);

            if (TwigIndex >= 0 && ItemIndex >= 0)
            {
                dictionary.Set(BakeTwigIndex, TwigIndex);
                dictionary.Set(BakeItemIndex, ItemIndex);

                if (PartIndex >= 0)
                    dictionary.Set(BakePartIndex, PartIndex);
            }
        }

        /// <summary>
        /// Grades in a fixed order. With no entries or no stored object id the result is None and
        /// the key is null. Otherwise the key is read, so Divorced, Invalid and Expired still
        /// return one. A stored id other than the object's own id gives Divorced, and a missing or
        /// unparsable hash gives Invalid. A hash that differs from the current geometry CRC, as
        /// after the geometry was edited, gives Expired.
        /// </summary>
        public static BakeDataState HarvestFromObject(RhinoObject obj, out BakeKey key)
        {
            key = null;
            var attributes = obj.Attributes;
            if (attributes.UserDictionary.Count == 0)
                return BakeDataState.None;

            var id = attributes.UserDictionary.GetGuid(BakeObjectGuid, Guid.Empty);
            if (id == Guid.Empty)
                return BakeDataState.None;

            HarvestFromDictionary(attributes.UserDictionary, out key);

            if (obj.Id != id)
                return BakeDataState.Divorced;

            var hashString = attributes.UserDictionary.GetString(BakeObjectHash, string.Empty);
            if (string.IsNullOrWhiteSpace(hashString))
                return BakeDataState.Invalid;

            if (!uint.TryParse(hashString, out var hash))
                return BakeDataState.Invalid;

            if (hash != obj.Geometry.DataCRC(0u))
                return BakeDataState.Expired;

            return BakeDataState.Valid;
        }
        /// <summary>
        /// Same grading for objects held in a 3dm file.
        /// </summary>
        public static BakeDataState HarvestFromObject(File3dmObject obj, out BakeKey key)
        {
            key = null;
            var attributes = obj.Attributes;
            if (attributes.UserDictionary.Count == 0)
                return BakeDataState.None;

            var id = attributes.UserDictionary.GetGuid(BakeObjectGuid, Guid.Empty);
            if (id == Guid.Empty)
                return BakeDataState.None;

            HarvestFromDictionary(attributes.UserDictionary, out key);

            if (obj.Id != id)
                return BakeDataState.Divorced;

            var hashString = attributes.UserDictionary.GetString(BakeObjectHash, string.Empty);
            if (string.IsNullOrWhiteSpace(hashString))
                return BakeDataState.Invalid;

            if (!uint.TryParse(hashString, out var hash))
                return BakeDataState.Invalid;

            if (hash != obj.Geometry.DataCRC(0u))
                return BakeDataState.Expired;

            return BakeDataState.Valid;
        }
        /// <summary>
        /// Any non-empty dictionary gives Valid, even with none of the key entries present; missing
        /// entries fall back to an empty name, an empty guid and -1 indices.
        /// </summary>
        public static BakeDataState HarvestFromDictionary(ArchivableDictionary dictionary, out BakeKey key)
        {
            key = null;

            if (dictionary.Count == 0)
                return BakeDataState.None;

            var name = dictionary.GetString(BakeProcessName, string.Empty);
            var guid = dictionary.GetGuid(BakeProcessGuid, Guid.Empty);
            var twig = dictionary.GetInteger(BakeTwigIndex, -1);
            var item = dictionary.GetInteger(BakeItemIndex, -1);
            var part = dictionary.GetInteger(BakePartIndex, -1);

            key = new BakeKey(name, guid, twig, item, part);

            return BakeDataState.Valid;
        }

        /// <summary>
        /// Example: process Loft with twig 2, item 5, part 0 formats as Loft, the first eight
        /// characters of the guid, twig:2, item:5, part:0, separated by commas; a blank name is
        /// written as unnamed.
        /// </summary>
        private string Format()
        {
            var sb = new StringBuilder();

            if (string.IsNullOrWhiteSpace(ProcessName))
                sb.Append("unnamed");
            else
                sb.Append(ProcessName);

            sb.Append($", {ProcessGuid.ToString().Substring(0, 8)}");

            // NOTE: Some processes, such as a context-probe can only identify the source process and not the exact information per individual id!
            if (TwigIndex >= 0 && ItemIndex >= 0)
            {
                sb.Append($", twig:{TwigIndex}");
                sb.Append($", item:{ItemIndex}");

                if(PartIndex >= 0)
                    sb.Append($", part:{PartIndex}");
            }

            return sb.ToString();
        }

        public override string ToString() => _toString;
        public override int GetHashCode() => _hashCode;
        public override bool Equals(object obj) => obj is BakeKey key && Equals(key);
        /// <summary>
        /// Equality compares the formatted text, so it sees only what Format writes: the first
        /// eight guid characters, indices only when twig and item are set, and a blank name the
        /// same as unnamed.
        /// </summary>
        public bool Equals(BakeKey other)
        {
            if (other is null)
                return false;

            return string.Equals(_toString, other._toString);
        }

        /// <summary>
        /// Orders by name, full process guid, then twig, item and part, comparing the raw fields
        /// rather than the formatted text; any key sorts after null.
        /// </summary>
        public int CompareTo(BakeKey other)
        {
            if (other is null)
                return 1;

            // Sort by name of process, might be different! This could matter!
            var comp = ProcessName.CompareTo(other.ProcessName);
            if (comp != 0)
                return comp;

            // Sort by process id, most likely the same almost always
            comp = ProcessGuid.CompareTo(other.ProcessGuid);
            if (comp != 0)
                return comp;

            // Sort by indexing
            comp = TwigIndex.CompareTo(other.TwigIndex);
            if (comp != 0)
                return comp;

            comp = ItemIndex.CompareTo(other.ItemIndex);
            if (comp != 0)
                return comp;

            return PartIndex.CompareTo(other.PartIndex);
        }
    }
}
