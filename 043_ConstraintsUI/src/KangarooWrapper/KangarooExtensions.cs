/*
 * Measures a goal's two particles at their current solver positions, returning 0 when the goal
 * does not hold exactly two particle indices.
 */
using KangarooSolver;
using KangarooSolver.Goals;
using Rhino.Geometry;
using System;

namespace ConstraintsUI.KangarooWrapper
{
    internal static class KangarooExtensions
    {
        public static double CurrentLength(this Spring spring, PhysicalSystemWrapper wrapper)
        {
            double len = 0.0;
            if (spring.PIndex != null && spring.PIndex.Length == 2)
            {
                len = wrapper.PhysicalSystem.Particles[spring.PIndex[0]].Position.DistanceTo(wrapper.PhysicalSystem.Particles[spring.PIndex[1]].Position);
            }
            return len;
        }

        public static double CurrentAlignedLength(this AlignedLength alignedLength, PhysicalSystemWrapper wrapper)
        {
            double len = 0.0;
            if (alignedLength.PIndex != null && alignedLength.PIndex.Length == 2)
            {
                Vector3d dir = wrapper.PhysicalSystem.Particles[alignedLength.PIndex[1]].Position - wrapper.PhysicalSystem.Particles[alignedLength.PIndex[0]].Position;
                // Absolute dot product of the alignment direction with the vector from the first
                // to the second particle: direction (1,0,0) with particles at (0,0,0) and (3,4,0)
                // gives 3, while CurrentUnalignedLength gives 5.
                len = Math.Abs(alignedLength.AlignmentDirection * dir);
            }
            return len;
        }

        public static double CurrentUnalignedLength(this AlignedLength alignedLength, PhysicalSystemWrapper wrapper)
        {
            double len = 0.0;
            if (alignedLength.PIndex != null && alignedLength.PIndex.Length == 2)
            {
                // Straight distance between the two particles, whatever the alignment direction.
                len = wrapper.PhysicalSystem.Particles[alignedLength.PIndex[0]].Position.DistanceTo(wrapper.PhysicalSystem.Particles[alignedLength.PIndex[1]].Position);
            }
            return len;
        }
    }
}
