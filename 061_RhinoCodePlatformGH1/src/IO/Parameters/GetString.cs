/*
 * Text input parameter: CreateParam maps the base class fields to a script parameter of
 * Grasshopper's GH_String type.
 */
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetString : Parameter
    {
        public GetString() { }
        public GetString( string name ) : base( name ) { }

        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.GH_String" );
            // Constrained by the archive's string parameter id, which sets it apart from
            // GetStringPath's constraint.
            IConstraint? parameterConstraint = new ConstraintParam( GH_ArchiveIO.GH1ParamString );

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
