/*
 * Boolean input parameter: CreateParam maps the fields read by the base class to a script
 * parameter of Grasshopper's GH_Boolean type.
 */
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetBoolean : Parameter
    {
        public GetBoolean() { }
        public GetBoolean( string name ) : base( name ) { }

        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.GH_Boolean" );
            // Constrained by the archive's boolean parameter id; run Read or the name constructor
            // first so the fields passed below are filled.
            IConstraint? parameterConstraint = new ConstraintParam( GH_ArchiveIO.GH1ParamBoolean );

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
