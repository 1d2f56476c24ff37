/*
 * Generic input parameter: CreateParam maps the base class fields to a script parameter typed as
 * Grasshopper's IGH_Goo interface.
 */
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetGenericObject : Parameter
    {
        public GetGenericObject() { }
        public GetGenericObject( string name ) : base( name ) { }
        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.IGH_Goo" );
            // The constraint uses the archive's generic-object parameter id; the fields below come
            // from the base Read or the name constructor.
            IConstraint? parameterConstraint = new ConstraintParam( GH_ArchiveIO.GH1ParamGenericObject );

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
