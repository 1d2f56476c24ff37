/*
 * Generic output parameter: CreateParam maps the fields read by ParameterSet to a script parameter
 * typed as Grasshopper's IGH_Goo.
 */
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class SetGenericObject : ParameterSet
    {
        public SetGenericObject() { }
        public SetGenericObject( string name ) : base( name ) { }
        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.IGH_Goo" );
            // Uses the same generic-object constraint id as GetGenericObject; only the read path
            // differs.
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
