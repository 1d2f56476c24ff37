/*
 * Common base for the sketch constraints, passing either a native pointer or a collection and id
 * on to Constraint.
 */
using System;
using Rhino.DocObjects;
using ConstraintsUI;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class SketchConstraint : Constraint
    {
        internal SketchConstraint(IntPtr ptr) : base(ptr) { }

        internal SketchConstraint(Constraints constraints, Guid id) : base(constraints, id) { }
    }
}
