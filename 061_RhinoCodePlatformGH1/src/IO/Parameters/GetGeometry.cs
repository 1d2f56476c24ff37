/*
 * Geometry input parameter: Read adds two 64-bit type filters to the common fields. CreateParam
 * passes both filters to a geometry constraint on an IGH_GeometricGoo-typed script parameter.
 */
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetGeometry : Parameter
    {
        /// <summary>
        /// Both filters default to 0 and only Read sets them, so a parameter built by name passes
        /// zeros to the constraint.
        /// </summary>
        public long ObjectTypeFilter { get; private set; }
        public long AnnotationTypeFilter { get; private set; }
        public GetGeometry() { }
        public GetGeometry( string name ) : base( name ) { }
        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Kernel.Types.IGH_GeometricGoo" );
            IConstraint? parameterConstraint = new ConstraintGeometry(
                ObjectTypeFilter, AnnotationTypeFilter );

            return new RhinoCodePlatform.GH.ScriptParamCTX<IConstraint>(
                name: this.Name,
                id: base.Id,
                type: type,
                constraint: parameterConstraint,
                prettyName: this.PrettyName,
                description: this.Description );
        }

        public override bool Read( GH_IReader reader )
        {
            if( base.Read( reader ) )
            {
                // The object filter is stored under "Filter", unlike GetModelObject's
                // "ObjectTypeFilter", so each key must match what its archives hold.
                this.ObjectTypeFilter = reader.GetInt64( "Filter" );
                this.AnnotationTypeFilter = reader.GetInt64( "AnnotationTypeFilter" );
                // Filters are read only after the base fields succeed; a false base result skips
                // them and returns false.
                return true;
            }

            return false;
        }
    }
}
