using System;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH
{
    /// <summary>
    /// Defines script parameter or component runtime parameters.
    /// </summary>
    public class ScriptParam : Param
    {
        /// <summary>
        /// Defines whether items are expanded by default when nesting
        /// parameter values in a runtime. 
        /// </summary>
        public const bool DEFAULT_EXPAND_ITEMS = true;


        /// <summary>
        /// Gets the pretty name of the parameter.
        /// </summary>
        public string PrettyName { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets the description of the parameter.
        /// </summary>
        public string Description { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets the data access of this parameter.
        /// </summary>
        public ScriptParamAccess Access { get; protected set; }

        /// <summary>
        /// Gets the kind of this parameter.
        /// </summary>
        public ScriptParamKind Kind { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this parameter should be hidden or not.
        /// </summary>
        public bool IsHidden { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the parameter support preview when generating image set.
        /// </summary>
        public bool? IsPreviewCapable { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this parameter is optional or not.
        /// </summary>
        public bool? IsOptional { get; protected set; }
        
        /// <summary>
        /// Gets a value indicating whether the complex values, are being expanded 
        /// into child parameters for scripting convenience. That means a point
        /// parameter will add `point_X`, `point_Y`, and `point_Z` parameters to the
        /// runtime. This is only a valid switch for non-primitive types.
        /// </summary>
        public bool? Expands { get; protected set; }


        /// <summary>
        /// Constructor for legacy data de-serialization. Do not use.
        /// </summary>
        [DataConstructor]
        protected ScriptParam() { }

        /// <summary>
        /// Creates a strict <see cref="ScriptParam"/> with given type and access.
        /// </summary>
        /// <param name="name">The name of the parameter. This is functional unique identifier of the parameter.
        /// Names cannot be altered once initialized and should only consist of alphanumeric and underscore characters.
        /// An underscore is treated like a space when naming the parameter.</param>
        /// <param name="type">The .NET representation of the parameter. Value types such as; <see cref="Type"/> of double, bool, string, 
        /// and supported generic types like; List{T}, Dictionary{TKey, TValue} will have their <see cref="Param.Type"/> resolved
        /// after construction. Otherwise if the type is too dynamically structured the <see cref="Param.Type"/> will be <see cref="ParamType.Object"/>. 
        /// Note, loading from serialization will ignore IsStrict.
        /// </param>
        /// <param name="prettyName">The pretty name is used for UI display not signature.</param>
        /// <param name="description">The UI description of the parameter value.</param>
        /// <param name="access">The number of values an inputs will receive. Outputs'value needs to match.</param>
        /// <param name="kind">Optional. Defines some additional behaviors of the param.</param>
        /// <param name="isHidden">Defines if the parameter will be hidden from the UI or not.</param>
        /// <param name="isStrict">Optional. Defines if the parameter can have multiple types or not. If this flag
        /// is disabled (False), then it will accept more than one .NET type.</param>
        /// <returns>A script component parameter configuration instance.</returns>
        public ScriptParam(string name, Type type, string prettyName, string description, ScriptParamAccess access,
            ScriptParamKind kind = ScriptParamKind.Default, bool isHidden = false, bool isStrict = true, 
            bool? isPreviewCapable = null, bool? isOptional = null, bool? expands = null)
            : base(name, type, isStrict)
        {
            // Name is assigned again after the base constructor so this class's copy of the name
            // matches the argument exactly.
            this.Name = name;
            this.PrettyName = prettyName;
            this.Description = description;
            this.Access = access;
            this.Expands = expands;
            this.Kind = kind;
            this.IsHidden = isHidden;
            this.IsPreviewCapable = isPreviewCapable;
            // Leaving IsPreviewCapable, IsOptional and Expands as null keeps them "unset", so
            // Write omits them and the saved data stays minimal.
            this.IsOptional = isOptional;
        }

        /// <summary>
        /// Creates a strict <see cref="ScriptParam"/> with given type and access
        /// with explicitly defined parameter type rather than resolved type.
        /// </summary>
        /// <param name="name">The name of the parameter. This is functional unique identifier of the parameter.
        /// Names cannot be altered once initialized and should only consist of alphanumeric and underscore characters.
        /// An underscore is treated like a space when naming the parameter.</param>
        /// <param name="paramType">The explicitly defined parameter type.</param>
        /// <param name="prettyName">The pretty name is used for UI display not signature.</param>
        /// <param name="description">The UI description of the parameter value.</param>
        /// <param name="access">The number of values an inputs will receive. Outputs'value needs to match.</param>
        /// <param name="kind">Optional. Defines some additional behaviors of the param.</param>
        /// <param name="isHidden">Defines if the parameter will be hidden from the UI or not.</param>
        /// <param name="isStrict">Optional. Defines if the parameter can have multiple types or not. If this flag
        /// is disabled (False), then it will accept more than one .NET type.</param>
        /// <returns>A script component parameter configuration instance.</returns>
        public ScriptParam(string name, ParamType paramType, string prettyName, string description, ScriptParamAccess access,
            ScriptParamKind kind = ScriptParamKind.Default, bool isHidden = false, bool isStrict = true,
            bool? isPreviewCapable = null, bool? isOptional = null, bool? expands = null)
            : base(name, paramType, isStrict)
        {
            // Same assignments as the Type constructor; keep both in step when a new property is
            // added.
            this.Name = name;
            this.PrettyName = prettyName;
            this.Description = description;
            this.Access = access;
            this.Expands = expands;
            this.Kind = kind;
            this.IsHidden = isHidden;
            this.IsPreviewCapable = isPreviewCapable; 
            this.IsOptional = isOptional;
        }

        /// <summary>
        /// Creates <see cref="ScriptParam"/> from a param, would normally be
        /// <see cref="PropertyParam"/> or <see cref="ResolvedParam"/>. This is typically
        /// the way to create a script parameter from a <see cref="ParamResolver.Param(Type, string, bool)"/>
        /// method.
        /// </summary>
        /// <param name="param">The base parameter to feed the script params.</param>
        /// <param name="prettyName">The pretty name is used for UI display not signature.</param>
        /// <param name="description">The UI description of the parameter value.</param>
        /// <param name="access">The number of values an inputs will receive. Outputs'value needs to match.</param>
        /// <param name="kind">Optional. Defines some additional behaviors of the param.</param>
        /// <param name="isHidden">Defines if the parameter will be hidden from the UI or not.</param>
        /// <param name="isStrict">Optional. Defines if the parameter can have multiple types or not. If this flag
        /// is disabled (False), then it will accept more than one .NET type.</param>
        /// <returns>A script component parameter configuration instance.</returns>
        public ScriptParam(Param param, string prettyName, string description, ScriptParamAccess access, 
            ScriptParamKind kind = ScriptParamKind.Default, bool isHidden = false, bool isStrict = true, 
            bool? isPreviewCapable = null, bool? isOptional = null, bool? expands = null)
            : base(param)
        {
            // Name and type come from the given param through the base constructor, so only the
            // script-specific metadata is set here.
            this.PrettyName = prettyName;
            this.Description = description;
            this.Access = access;
            this.Expands = expands;
            this.Kind = kind;
            this.IsHidden = isHidden;
            this.IsPreviewCapable = isPreviewCapable;
            this.IsOptional = isOptional;
            // IsStrict is set after the base copy, so the argument overrides whatever strictness
            // the source param carried.
            this.IsStrict = isStrict;
        }

        /// <summary>
        /// Creates a <see cref="Description"/> tagged with an optional marker
        /// when the parameter is optional or its optional state is unset.
        /// </summary>
        /// <returns>New <see cref="ScriptParam.Description"/> with meta-data tag.</returns>
        public string GetTaggedDescription()
        {
            // A null IsOptional counts as optional, so an unset flag still adds the tag. Example:
            // "Radius" with IsOptional null gives "Radius (Optional)".
            return Description + (IsOptional ?? true ? " (Optional)" : string.Empty);
        }

        /// <inheritdoc/>
        public override void Read(IReader reader)
        {
            // The base fields are read first; every key below is optional, so a missing key keeps
            // the constructor default rather than failing the load.
            base.Read(reader);

            // extract optionals
            if (reader.TryReadString("pretty", out var pretty))
                this.PrettyName = pretty;
            if (reader.TryReadString("desc", out var desc))
                this.Description = desc;
            if (reader.TryReadEnum<ScriptParamAccess>("access", out var access))
                this.Access = access;
            if (reader.TryReadEnum<ScriptParamKind>("kind", out var kind))
                this.Kind = kind;
            // Expands is set only when the key is present; a missing key leaves it null instead of
            // false, which keeps the round trip exact.
            if (reader.TryReadBoolean("expands", out bool expands))
                this.Expands = expands;
            if (reader.TryReadBoolean("hidden", out bool hidden))
                this.IsHidden = hidden;
            if (reader.TryReadBoolean("previews", out bool previews))
                this.IsPreviewCapable = previews;
            // A missing "optional" key leaves IsOptional null, and GetTaggedDescription then
            // treats the param as optional.
            if(reader.TryReadBoolean("optional", out bool optional))
                this.IsOptional = optional;
        }

        /// <inheritdoc/>
        public override void Write(IWriter writer)
        {
            // Only non-default values are written, and Read leaves defaults in place for missing
            // keys, so the two methods must agree on which values count as default.
            base.Write(writer);

            if (!string.IsNullOrEmpty(PrettyName))
                writer.WriteString("pretty", PrettyName);
            if (!string.IsNullOrEmpty(Description))
                writer.WriteString("desc", Description);
            // Item is the implied access whenever the "access" key is absent, so changing this
            // default changes how older saved data loads.
            if (Access != ScriptParamAccess.Item)
                writer.WriteEnum("access", Access);
            if (Kind != ScriptParamKind.Default)
                writer.WriteEnum("kind", Kind);
            // The nullable flags are written only when set, so true, false and unset all survive a
            // round trip.
            if (Expands.HasValue) 
                writer.WriteBoolean("expands", Expands.Value);
            // Only true is written; false and absent mean the same thing on read.
            if(IsHidden)
                writer.WriteBoolean("hidden", IsHidden);
            if (IsPreviewCapable.HasValue)
                writer.WriteBoolean("previews", IsPreviewCapable.Value);
            if (IsOptional.HasValue)
                writer.WriteBoolean("optional", IsOptional.Value);
        }
    }
}
