/*
 * Base for archived parameters: Read loads the shared identity, text and tree-access fields from a
 * GH_IReader, and Write stores them under the same keys. Subclasses call base.Read before reading
 * their own fields and implement CreateParam to build a typed script parameter from these
 * properties. FromChunk creates a parameter and reads it from the reader's "Container" chunk, so
 * that chunk must exist.
 */
using System;
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public abstract partial class Parameter : GH_ISerializable
    {
        public abstract RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam();

        /// <summary>
        /// Generic counterpart of GetAny.FromChunk for types needing no extra constructor argument;
        /// the new() constraint lets it build the instance.
        /// </summary>
        public static TParameter FromChunk<TParameter>( GH_IReader reader )
            where TParameter : Parameter, new()
        {
            // Let create the parameter
            var param = new TParameter();

            // And read itself
            param.Read( reader.FindChunk( "Container" )! );

            return param;
        }
        public bool TreeAccess { get; protected set; }
        public Guid Id { get; protected set; } = Guid.Empty;
        public string Name { get; protected set; } = string.Empty;
        public string PrettyName { get; protected set; } = string.Empty;
        public string Description { get; protected set; } = string.Empty;
        public string Prompt { get; protected set; } = string.Empty;

        protected Parameter() { }
        protected Parameter( string name )
        {
            this.Name = name;
            // Prompt is still empty in this constructor, so PrettyName always equals name here.
            this.PrettyName = string.IsNullOrWhiteSpace( this.Prompt ) ? name : this.Prompt;
        }

        public virtual bool Read( GH_IReader reader )
        {
            // The archive's "NickName" feeds Name and its "Name" feeds PrettyName; Write stores
            // them back under the same keys.
            this.Id = reader.GetGuid( "InstanceGuid" );
            this.Name = reader.GetString( "NickName" );
            this.PrettyName = reader.GetString( "Name" );

            // The local is seeded but Description is assigned only when the key exists, so a
            // missing key keeps the previous Description.
            var description = this.PrettyName;
            if( reader.TryGetString( "Description", ref description ) )
                this.Description = description;

            var prompt = this.PrettyName;
            if( reader.TryGetString( "Prompt", ref prompt ) )
                this.Prompt = prompt;

            // A non-blank Prompt overrides the display name: Name "Radius" with Prompt "Pick
            // radius" gives PrettyName "Pick radius".
            this.PrettyName = string.IsNullOrWhiteSpace( this.Prompt ) ? this.PrettyName : this.Prompt;

            var treeAccess = false;
            if( reader.TryGetBoolean( "TreeAccess", ref treeAccess ) )
                this.TreeAccess = treeAccess;
            // Always true, so subclasses that check base.Read always go on to their own fields.
            return true;
        }

        public virtual bool Write( GH_IWriter writer )
        {
            writer.SetGuid( "InstanceGuid", this.Id );
            writer.SetString( "NickName", this.Name );
            // PrettyName is written after any Prompt override, so a round trip keeps the
            // prompt-derived display name.
            writer.SetString( "Name", this.PrettyName );
            writer.SetString( "Description", this.Description );
            writer.SetString( "Prompt", this.Prompt );
            writer.SetBoolean( "TreeAccess", this.TreeAccess );
            return true;
        }
    }
}
