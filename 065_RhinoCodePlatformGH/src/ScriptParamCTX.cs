using System;

using RhinoCodePlatform.GH.Constraints;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH
{
    /// <summary>
    /// Works like <see cref="ScriptParam"/> but with a constrained step between inputs and outputs
    /// of the two parameters (element index to element index).
    /// Note, this code implementation type is <c>CTX</c>, which is deprecated and was used for a previous
    /// compiler. This is still a valid code task implementation type and should supported in the currently
    /// project format.
    /// </summary>
    /// <typeparam name="TConstraint">The constraint type to associate with the input - output.</typeparam>
    /// <remarks>
    /// Do not use, only valid for this compiler.
    /// </remarks>
    public class ScriptParamCTX<TConstraint> : ScriptParam where TConstraint : IConstraint
    {
        /// <summary>
        /// Temporary storage between read and InitScriptParamCTX() call.
        /// </summary>
        protected Guid m_targetParamId = Guid.Empty;

        /// <summary>
        /// Gets the constraint associated with the input - target parameter.
        /// </summary>
        public TConstraint Constraint { get; protected set; }


        /// <summary>
        /// Constructor for legacy data de-serialization. Do not use.
        /// </summary>
        [DataConstructor]
        protected ScriptParamCTX() { }

        /// <summary>
        /// Creates an input or output bound to the parameter <paramref name="id"/> of a contextual
        /// definition, whose values must meet <paramref name="constraint"/>.
        /// </summary>
        public ScriptParamCTX(string name, Guid id, Rhino.Runtime.Code.ParamType type, TConstraint constraint,
            string prettyName, string description, ScriptParamKind kind = ScriptParamKind.Default)
            : base(name, type, prettyName, description, ScriptParamAccess.Item, kind)
        {
            m_targetParamId = id;
            Constraint = constraint;
        }

        /// <inheritdoc/>
        public override void Read(IReader reader)
        {
            // The target id is held in m_targetParamId until the target parameter can be resolved,
            // since it is not available during reading.
            base.Read(reader);

            // ReadGuid is required here, unlike the optional constraint, so data without
            // "targetId" goes through the reader's failure path.
            m_targetParamId = reader.ReadGuid("targetId");
            if (reader.TryRead<TConstraint>("constraint", out var constraint)) 
                Constraint = constraint;
        }

        /// <inheritdoc/>
        public override void Write(IWriter writer)
        {
            base.Write(writer);

            writer.WriteGuid("targetId", m_targetParamId);
            // A null constraint is left out of the output, and Read then leaves Constraint unset.
            if (Constraint is not null)
                writer.Write("constraint", Constraint);
        }
    }
}
