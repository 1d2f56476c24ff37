/*
 * Immutable record of the ids wired into and out of an owner object, with counts and indexed
 * access. Input and output sequences are copied into arrays at construction, and null sequences
 * become a shared empty array, so the counts never change afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Doc
{
    public class ObjectConnectivity : IObjectConnectivity
    {
        #region fields and constructors
        private static readonly Guid[] _empty = new Guid[0];
        private readonly Guid[] _in;
        private readonly Guid[] _out;

        public ObjectConnectivity(Guid owner)
        {
            Owner = owner;
            _in = _empty;
            _out = _empty;
            InputCount = 0;
            OutputCount = 0;
        }

        public ObjectConnectivity(Guid owner, IEnumerable<Guid> inputs, IEnumerable<Guid> outputs)
        {
            Owner = owner;

            if (inputs == null)
            { _in = _empty; }
            else
            { _in = inputs.ToArray(); }

            if (outputs == null)
            { _out = _empty; }
            else
            { _out = outputs.ToArray(); }

            InputCount = _in.Length;
            OutputCount = _out.Length;
        }
        #endregion

        #region properties
        public Guid Owner { get; }
        public int InputCount { get; }
        public int OutputCount { get; }
        #endregion

        #region methods
        /// <summary>
        /// Indices run from 0 to InputCount - 1; anything else throws from the array access.
        /// </summary>
        public Guid Input(int index)
        {
            return _in[index];
        }

        /// <summary>
        /// Indices run from 0 to OutputCount - 1; anything else throws from the array access.
        /// </summary>
        public Guid Output(int index)
        {
            return _out[index];
        }

        public IEnumerable<Guid> Inputs
        {
            get
            {
                return _in;
            }
        }

        public IEnumerable<Guid> Outputs
        {
            get
            {
                return _out;
            }
        }
        #endregion
    }
}
