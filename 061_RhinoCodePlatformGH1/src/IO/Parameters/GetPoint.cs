/*
 * Point input parameter: CreateParam maps the base class fields to a script parameter of
 * Grasshopper's GH_Point type.
 */
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetPoint : Parameter
    {
        public GetPoint() { }

        public GetPoint( string name ) : base( name ) { }

        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.GH_Point" );
            // Constrained by the archive's point parameter id; name, id and text fields come from
            // the base class.
            IConstraint? parameterConstraint = new ConstraintParam(
                GH_ArchiveIO.GH1ParamPoint );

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
