/*
 * Holds three optional flags, each true, false or null for unset, and builds preset combinations
 * of them through static factory methods. Presets either start from Default or set their flags in
 * an object initializer. Callers merge option sets with the &, | and ^ operators. Equality
 * compares all three flags value by value, with null matching only null.
 */
namespace Rhino.Runtime.Code.Editor.Aspects
{
    public class AddOptions : System.IEquatable<AddOptions>
    {
        public static AddOptions Default()
        {
            return new AddOptions
            {
                ReadOnly = false,
                Locked = false,
                AppendToRecents = true
            };
        }

        /// <summary>
        /// Leaves every flag null, so using it as the right operand of | or ^ keeps the left side's
        /// flags unchanged.
        /// </summary>
        public static AddOptions Empty()
        {
            return new AddOptions
            {
            };
        }

        /// <summary>
        /// Starts from Default and turns off only AppendToRecents, giving ReadOnly false, Locked
        /// false and AppendToRecents false.
        /// </summary>
        public static AddOptions New()
        {
            var options = Default();
            options.AppendToRecents = false;
            return options;
        }

        public static AddOptions Temporary()
        {
            var options = Default();
            options.AppendToRecents = false;
            return options;
        }

        /// <summary>
        /// Sets all three flags explicitly, so none of them stays null.
        /// </summary>
        public static AddOptions Managed()
        {
            return new AddOptions
            {
                ReadOnly = false,
                Locked = true,
                AppendToRecents = false
            };
        }

        public static AddOptions ManagedReadOnly()
        {
            return new AddOptions
            {
                ReadOnly = true,
                Locked = true,
                AppendToRecents = false
            };
        }

        /// <summary>
        /// Null means the flag is unset, and the merge operators treat it differently from false.
        /// </summary>
        public bool? ReadOnly { get; set; }
        public bool? Locked { get; set; }
        public bool? AppendToRecents { get; set; }

        public AddOptions()
        {
        }

        /// <summary>
        /// The options argument must not be null, and each flag value is copied into this instance.
        /// </summary>
        public AddOptions(AddOptions options)
        {
            this.ReadOnly = options.ReadOnly;
            this.Locked = options.Locked;
            this.AppendToRecents = options.AppendToRecents;
        }

        /// <summary>
        /// Checks the left operand for null first so that l.Equals is never called on null, and two
        /// nulls compare equal.
        /// </summary>
        public static bool operator ==(AddOptions l, AddOptions r)
        {
            if (ReferenceEquals(l, null))
                return ReferenceEquals(r, null);
            return l.Equals(r);
        }

        public static bool operator !=(AddOptions l, AddOptions r)
        {
            return !(l == r);
        }

        /// <summary>
        /// Keeps a flag only where both sides agree and leaves it null otherwise. For example,
        /// ReadOnly true &amp; false yields null, while Locked true &amp; true yields true. Neither
        /// operand may be null.
        /// </summary>
        public static AddOptions operator &(AddOptions l, AddOptions r)
        {
            var ret = new AddOptions();
            ret.ReadOnly = r.ReadOnly == l.ReadOnly ? l.ReadOnly : ret.ReadOnly;
            ret.Locked = r.Locked == l.Locked ? l.Locked : ret.Locked;
            ret.AppendToRecents = r.AppendToRecents == l.AppendToRecents ? l.AppendToRecents : ret.AppendToRecents;
            return ret;
        }

        public static AddOptions operator |(AddOptions l, AddOptions r)
        {
            var ret = new AddOptions();
            // The right operand wins wherever it has a value. For example, Default |
            // ManagedReadOnly gives ReadOnly true, Locked true and AppendToRecents false, and a
            // null on the right falls back to the left's flag.
            ret.ReadOnly = r.ReadOnly == null ? l.ReadOnly : r.ReadOnly;
            ret.Locked = r.Locked == null ? l.Locked : r.Locked;
            ret.AppendToRecents = r.AppendToRecents == null ? l.AppendToRecents : r.AppendToRecents;
            return ret;
        }

        /* All combine toward right. */
        public static AddOptions operator ^(AddOptions l, AddOptions r)
        {
            var ret = new AddOptions();
            ret.ReadOnly = r.ReadOnly == null ? l.ReadOnly : r.ReadOnly;
            ret.Locked = r.Locked == null ? l.Locked : r.Locked;
            ret.AppendToRecents = r.AppendToRecents == null ? l.AppendToRecents : r.AppendToRecents;
            return ret;
        }

        public bool Equals(AddOptions other)
        {
            if (ReferenceEquals(other, null))
                return false;
            // Nullable comparison makes null equal to null but unequal to false, so Empty differs
            // from Default.
            if (this.ReadOnly == other.ReadOnly &&
                this.Locked == other.Locked &&
                this.AppendToRecents == other.AppendToRecents)
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            var other = obj as AddOptions;
            // The as cast turns null and any non-AddOptions object into null, so both give false.
            return other is null ? false : Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the ReadOnly and Locked hashes with a 17 and 23 multiply-add, and
                // unchecked lets the arithmetic wrap instead of throwing on overflow.
                int hash = 17;
                hash = hash * 23 + ReadOnly?.GetHashCode() ?? 0;
                hash = hash * 23 + Locked?.GetHashCode() ?? 0;
                return hash;
            }
        }
    }
}
