using System;
using System.Text;
using Grasshopper.Extensions;
using Rhino.Collections;
using Rhino.DocObjects;

namespace Grasshopper.Bake
{
    /// <summary>
    /// A Bake key is used to uniquely identify a baked object.
    /// </summary>
    public sealed class BakeKey : IEquatable<BakeKey>, IComparable<BakeKey>
    {
        public const string BakeObjectGuid = "G2ObjGuid";
        public const string BakeObjectHash = "G2ObjHash";
        public const string BakeProcessName = "G2ProcName";
        public const string BakeProcessGuid = "G2ProcGuid";
        public const string BakeTwigIndex = "G2Twig";
        public const string BakeItemIndex = "G2Item";
        public const string BakePartIndex = "G2Part";

        readonly string _toString;
        readonly int _hashCode;

        public BakeKey(string name, Guid guid, int twig, int item, int part)
        {
            // Indices below -1 clip to -1, meaning unset, so every negative index compares equal
            // to every other.
            ProcessName = name ?? string.Empty;
            ProcessGuid = guid;
            TwigIndex = twig.Clip(-1, int.MaxValue);
            ItemIndex = item.Clip(-1, int.MaxValue);
            PartIndex = part.Clip(-1, int.MaxValue);
            
            // The formatted text serves as identity for equality and hashing, so any field left
            // out of Format is ignored when comparing keys.
            _toString = Format();
            _hashCode = _toString.GetHashCode();
        }
        
        public static bool operator ==(BakeKey a, BakeKey b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.Equals(b);
        }
        public static bool operator !=(BakeKey a, BakeKey b) => !(a == b);

        /// <summary>
        /// Name of the process that baked the data.
        /// Uniquely identifies the bake process in combination with a static process Guid.
        /// </summary>
        public string ProcessName { get; }

        /// <summary>
        /// Guid of the process that baked the data.
        /// Uniquely identifies the bake process in combination with a static process name.
        /// </summary>
        public Guid ProcessGuid { get; }

        /// <summary>
        /// Index of the twig inside a meaningful grouping according to the bake process.
        /// Twig indices are always reset to 0 as they enter a Cluster or other meaningful processing unit.
        /// </summary>
        public int TwigIndex { get; }

        /// <summary>
        /// Index of the item inside a meaningful grouping according to the bake process.
        /// Item indices are always reset to 0 as they enter a Cluster or other meaningful processing unit.
        /// </summary>
        public int ItemIndex { get; }

        /// <summary>
        /// Index of the baked subpart of the data in question.
        /// This happens if one item of data is broken down into multiple geometries during baking.
        /// </summary>
        public int PartIndex { get; }

        public BakeKey WithGuid(Guid guid)
        {
            return new BakeKey(ProcessName, guid, TwigIndex, ItemIndex, PartIndex);
        }

        public BakeKey WithIndices(int twig, int item, int part)
        {
            if (twig == TwigIndex && item == ItemIndex && part == PartIndex) return this;
            return new BakeKey(ProcessName, ProcessGuid, twig, item, part);
        }

        public BakeKey WithTwig(int twig)
        {
            if (twig == TwigIndex) return this;
            return new BakeKey(ProcessName, ProcessGuid, twig, ItemIndex, PartIndex);
        }

        public BakeKey WithItem(int item)
        {
            if (item == ItemIndex) return this;
            return new BakeKey(ProcessName, ProcessGuid, TwigIndex, item, PartIndex);
        }

        public BakeKey WithPart(int part)
        {
            if (part == PartIndex) return this;
            return new BakeKey(ProcessName, ProcessGuid, TwigIndex, ItemIndex, part);
        }

        public void AssignToObject(RhinoObject obj, bool assignObjectGuid = true, bool assignObjectHash = true)
        {
            ArchivableDictionary dict = obj.Attributes.UserDictionary;
            AssignToDictionary(dict);

            if (assignObjectGuid) dict.Set(BakeObjectGuid, obj.Id);

            // Stores the geometry CRC as decimal text; HarvestFromObject reparses it as uint, and
            // edited geometry then reports Expired.
            if (assignObjectHash) dict.Set(BakeObjectHash, obj.Geometry.DataCRC(0).ToString());
        }

        public void AssignToDictionary(ArchivableDictionary dictionary)
        {
            // Process Guid must be set before writing; an empty Guid would make keys from
            // different processes indistinguishable when harvested.
            if (ProcessGuid == Guid.Empty) throw new InvalidOperationException("Bake keys must have a valid ProcessGuid assigned before being assigned.");
            
            dictionary.Set(BakeProcessName, ProcessName);
            dictionary.Set(BakeProcessGuid, ProcessGuid);
            // Indices are written only when both twig and item are set, and part only beside them,
            // matching what Format includes.
            if (TwigIndex >= 0 && ItemIndex >= 0)
            {
                dictionary.Set(BakeTwigIndex, TwigIndex);
                dictionary.Set(BakeItemIndex, ItemIndex);
                if (PartIndex >= 0) dictionary.Set(BakePartIndex, PartIndex);
            }
        }

        public static BakeDataState HarvestFromObject(RhinoObject obj, out BakeKey key)
        {
            key = null;
            ObjectAttributes attributes = obj.Attributes;
            if (attributes.UserDictionary.Count == 0) return BakeDataState.None;

            Guid objGuid = attributes.UserDictionary.GetGuid(BakeObjectGuid, Guid.Empty);
            
            if (objGuid == Guid.Empty) return BakeDataState.None;
            // An object whose Id differs from the stored Guid carries copied attributes, for
            // example from a copy-paste, and is reported as Divorced.
            if (obj.Id != objGuid) return BakeDataState.Divorced;

            string hash = attributes.UserDictionary.GetString(BakeObjectHash, string.Empty);
            if (string.IsNullOrWhiteSpace(hash)) return BakeDataState.Invalid;

            if (!uint.TryParse(hash, out uint uintHash)) return BakeDataState.Invalid;
            if (uintHash != obj.Geometry.DataCRC(0)) return BakeDataState.Expired;

            return HarvestFromDictionary(attributes.UserDictionary, out key);
        }
        
        public static BakeDataState HarvestFromDictionary(ArchivableDictionary dictionary, out BakeKey key)
        {
            key = null;

            if (dictionary.Count == 0) return BakeDataState.None;

            // Data is probably ok
            string n = dictionary.GetString(BakeProcessName, string.Empty);
            Guid g = dictionary.GetGuid(BakeProcessGuid, Guid.Empty);
            int t = dictionary.GetInteger(BakeTwigIndex, -1);
            int i = dictionary.GetInteger(BakeItemIndex, -1);
            int p = dictionary.GetInteger(BakePartIndex, -1);
            key = new BakeKey(n, g, t, i, p);
            return BakeDataState.Valid;
        }
        
        string Format()
        {
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrWhiteSpace(ProcessName))
                sb.Append("unnamed");
            else sb.Append(ProcessName);

            // Only the first 8 hex digits of the Guid go into the text, so two Guids sharing that
            // prefix and name give keys that are Equal, though CompareTo still orders them apart.
            sb.Append(", " + ProcessGuid.ToString().Substring(0, 8));
            if (TwigIndex >= 0 && ItemIndex >= 0)
            {
                sb.Append(", twig:" + TwigIndex);
                sb.Append(", item:" + ItemIndex);
                if (PartIndex >= 0)
                    sb.Append(", part:" + PartIndex);
            }

            return sb.ToString();
        }

        public override string ToString() => _toString;
        public override int GetHashCode() => _hashCode;
        public override bool Equals(object obj) => obj is BakeKey bk && Equals(bk);
        public bool Equals(BakeKey other)
        {
            if (other is null) return false;
            return string.Equals(_toString, other._toString);
        }
        
        public int CompareTo(BakeKey other)
        {
            if (other is null) return 1;

            // Compares names culture-sensitively and on all fields, so ordering can disagree with
            // Equals, which uses the formatted text.
            int i = ProcessName.CompareTo(other.ProcessName);
            if (i != 0) return i;
            
            i = ProcessGuid.CompareTo(other.ProcessGuid);
            if (i != 0) return i;
            
            i = TwigIndex.CompareTo(other.TwigIndex);
            if (i != 0) return i;

            i = ItemIndex.CompareTo(other.ItemIndex);
            if (i != 0) return i;

            return PartIndex.CompareTo(other.PartIndex);
        }
    }
}
