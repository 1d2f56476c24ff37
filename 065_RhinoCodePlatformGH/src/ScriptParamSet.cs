using System;
using System.Collections.Generic;

using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.GH
{
	/// <summary>
	/// A set of <see cref="ScriptParam"/>. Typically used for inputs or outputs.
	/// </summary>
	public sealed class ScriptParamSet : ParamSet<ScriptParam>
	{
        /// <summary>
        /// Creates a new empty script parameter set.
        /// </summary>
        /// <param name="direction">The direction in relation of managed and native data.</param>
        public ScriptParamSet(ConvertDirection direction)
            : base(direction) { }

		/// <summary>
		/// Creates a new script parameter set.
		/// </summary>
		/// <param name="parameter">Parameters to create the set from.</param>
		/// <param name="direction">The direction in relation of managed and native data.</param>
		/// <exception cref="ArgumentException">Thrown for invalid paramter arguments.</exception>
		public ScriptParamSet(IEnumerable<ScriptParam> parameter, ConvertDirection direction) : base(parameter, direction) { }

        /// <summary>
        /// Adds a new item.
        /// </summary>
        /// <param name="param">The item to add.</param>
        public void Add(ScriptParam param)
        {
            // No duplicate or null check is made here; names are not compared, so the caller must
            // keep parameter names unique.
            m_params.Add(param);
        }
    }
}
