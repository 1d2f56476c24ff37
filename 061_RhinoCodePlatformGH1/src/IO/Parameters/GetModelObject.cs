/*
 * Model object input parameter: Read adds object and annotation type filters to the common fields.
 * CreateParam passes both to a geometry constraint on a script parameter typed as Grasshopper's
 * ModelObject.
 */
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.GH1.IO.Parameters
{
    public sealed class GetModelObject : Parameter
    {
        /// <summary>
        /// Both filters default to 0 and are set only by Read, so a parameter built by name hands
        /// zeros to the constraint.
        /// </summary>
        public long ObjectTypeFilter { get; private set; }
        public long AnnotationTypeFilter { get; private set; }

        public GetModelObject() { }
        public GetModelObject( string name ) : base( name ) { }

        public override RhinoCodePlatform.GH.ScriptParamCTX<IConstraint> CreateParam()
        {
            ParamType type = new ParamDeferredType( "Grasshopper", "Grasshopper.Rhinoceros.Model.ModelObject" );
            // The same geometry constraint as GetGeometry, differing only in the parameter type
            // above.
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
                // Stored under "ObjectTypeFilter" here, while GetGeometry reads "Filter", so the
                // two keys are not interchangeable.
                this.ObjectTypeFilter = reader.GetInt64( "ObjectTypeFilter" );
                this.AnnotationTypeFilter = reader.GetInt64( "AnnotationTypeFilter" );
                return true;
            }

            return false;
        }
    }
}
