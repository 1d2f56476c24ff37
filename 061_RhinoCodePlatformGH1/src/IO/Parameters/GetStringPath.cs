/*
 * Path input parameter: CreateParam maps the base class fields to a GH_String-typed script
 * parameter marked as a path.
 */
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetStringPath : Parameter
    {
        public GetStringPath() { }
        public GetStringPath( string name ) : base( name ) { }

        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.GH_String" );
            IConstraint? parameterConstraint = new ConstraintParam( GH_ArchiveIO.GH1GetParamStringPath );

            // It shares GetString's GH_String type but uses its own constraint id and passes
            // ScriptParamKind.PathString, which the other parameter types leave unset.
            return new RhinoCodePlatform.GH.ScriptParamCTX<IConstraint>(
                name: this.Name,
                id: base.Id,
                type: type,
                constraint: parameterConstraint,
                prettyName: this.PrettyName,
                description: this.Description,
                kind: RhinoCodePlatform.GH.ScriptParamKind.PathString );
        }
    }
}
