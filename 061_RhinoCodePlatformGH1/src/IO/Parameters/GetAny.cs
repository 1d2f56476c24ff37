/*
 * Describes a parameter of any Grasshopper goo type whose constraint is tied to a parameter type
 * id supplied at load time. FromChunk builds it with that id and reads the common fields from the
 * "Container" chunk. CreateParam then turns it into a script parameter typed as IGH_Goo.
 */
using System;
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetAny : Parameter
    {
        #region static factories

        /// <summary>
        /// The reader must contain a "Container" chunk, since its result is handed straight to
        /// Read.
        /// </summary>
        public static GetAny FromChunk( Guid id, GH_IReader reader )
        {
            var param = new GetAny( id );
            param.Read( reader.FindChunk( "Container" )! );
            return param;
        }
        #endregion

        #region properties

        /// <summary>
        /// Stays Guid.Empty when built through the public parameterless constructor, because only
        /// the private constructor sets it.
        /// </summary>
        public Guid TypeId { get; private set; } = Guid.Empty;
        #endregion

        #region ctor

        public GetAny() { }
        GetAny( Guid paramTypeId ) => this.TypeId = paramTypeId;
        #endregion


        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.IGH_Goo" );
            // The constraint is keyed by the stored type id rather than by a fixed parameter id.
            IConstraint? parameterConstraint = new ConstraintParam( this.TypeId );

            return new RhinoCodePlatform.GH.ScriptParamCTX<IConstraint>(
                name: this.Name,
                id: base.Id,
                type: type,
                constraint: parameterConstraint,
                prettyName: this.PrettyName,
                description: this.Description );
        }
    }
}
