using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH
{
    /// <summary>
    /// Script component specialized param specification. Works the same as <see cref="ParamSpec"/>
    /// but adds the ability to read or write additional metadata. 
    /// </summary>
    public class ScriptParamSpec : ParamSpec
    {
        /// <summary>
        /// The pretty name of the parameter. This has no functional importance.
        /// </summary>
        public string PrettyName { get; }

        /// <summary>
        /// The description of the parameter. This has no functional importance.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Complex data access type of the parameter.
        /// </summary>
        public ScriptParamAccess? Access { get; }

        /// <summary>
        /// Indicates whether this specification has a readable
        /// <see cref="PrettyName"/> set.
        /// </summary>
        public bool HasPrettyName { get; }

        /// <summary>
        /// Indicates whether this specification has a readable
        /// <see cref="Description"/> set.
        /// </summary>
        public bool HasDescription { get; }

        /// <summary>
        /// Indicates whether this specification has a readable
        /// <see cref="Access"/> type set.
        /// </summary>
        public bool HasAccess { get; }

        /// <summary>
        /// Creates a script parameter specification of any type, with nothing else set.
        /// </summary>
        public ScriptParamSpec(string name) : this(name, ParamType.Any) { }

        /// <summary>
        /// Creates new script parameter specification.
        /// </summary>
        /// <param name="name">The name designation of the parameter. This becomes the variable name and has functional
        /// importance. The name can be alphanumeric and underscores. Underscores are treated like spaces when labeled.</param>
        /// <param name="type">The external .NET type this parameter should serialize and deserialize from native.</param>
        public ScriptParamSpec(string name, ParamType type,
            string prettyName = null, string description = null, ScriptParamAccess? access = null)
            : base(name, type)
        {
            // Null is allowed for all three, and each one then counts as not set.
            this.PrettyName = prettyName;
            this.Description = description;
            this.Access = access;

            // A whitespace-only pretty name or description counts as absent, but the raw value is
            // still stored in the property.
            this.HasPrettyName = !string.IsNullOrWhiteSpace(PrettyName);
            this.HasDescription = !string.IsNullOrWhiteSpace(Description);
            // A null Access means the spec does not specify access, which is different from Item.
            this.HasAccess = Access.HasValue;
        }
    }
}
