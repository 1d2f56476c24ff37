/*
 * Holds a native constraint solver handle built from a document serial number and a Constraints
 * object, and exposes solving and analysis through it. Solve and ReplaceAll pass calls to the
 * native side. Result queries go through the Kangaroo physical system and goal objects that the
 * native side names by GUID. Those GUIDs are resolved through the NamedCallbacks dictionaries.
 * GetConflictingGoals groups unresolved goals into clusters that fight over shared particles, and
 * ConstraintForGoal maps a goal back to the constraint it came from. Dispose frees the native
 * handle once.
 */
using Rhino;
using Rhino.Runtime.InteropWrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using KangarooSolver;

using ConstraintsUI.KangarooWrapper;


namespace ConstraintsUI.ConstraintsSDK.Solver
{
    internal sealed class ConstraintsSolver : IDisposable
    {
        /// <summary>
        /// Kept so ConstraintForGoal can walk the same constraints the native solver was created
        /// from.
        /// </summary>
        Constraints constraints = null;
        public ConstraintsSolver(RhinoDoc doc, Constraints constraints)
        {
            this.constraints = constraints;
            cppPtr = UnsafeNativeMethods.CreateNewConstraintsSolver(doc.RuntimeSerialNumber, constraints.ConstPointer());
        }

        public void Solve()
        {
            UnsafeNativeMethods.ConstraintsSolverSolve(cppPtr);
        }

        public void ReplaceAll()
        {
            UnsafeNativeMethods.ConstraintsSolverReplaceAll(cppPtr);
        }

        /// <summary>
        /// False when there is no physical system yet, as well as when it reports an unsolved
        /// state.
        /// </summary>
        public bool Solved
        {
            get
            {
                return PhysicalSystemWrapper != null && PhysicalSystemWrapper.IsSolved();
            }
        }

        Guid[] GoalIdsForConstraint(Guid constraintId)
        {
            using (SimpleArrayGuid ids = new SimpleArrayGuid())
            {
                UnsafeNativeMethods.ConstraintsSolverGoalIdsForConstraint(cppPtr, constraintId, ids.NonConstPointer());
                return ids.ToArray();
            }
        }

        /// <summary>
        /// Goals are found through the NamedCallbacks registry; an id with no registered goal gives
        /// null.
        /// </summary>
        GoalObject GoalForGoalId(Guid goalId)
        {
            GoalObject rv = null;
            if (NamedCallbacks.GoalObjects.TryGetValue(goalId, out rv))
                return rv;
            return null;
        }

        /// <summary>
        /// A linear search: for each constraint its goal ids are fetched from the native side and
        /// turned into goal objects, and the first constraint whose goals contain the given one is
        /// returned. It returns null if none match.
        /// </summary>
        public Constraint ConstraintForGoal(GoalObject goal)
        {            
            foreach (Constraint constraint in constraints)
            {
                Guid[] gIds = GoalIdsForConstraint(constraint.Id);
                List<GoalObject> goals = new List<GoalObject>();
                foreach (Guid gid in gIds)
                {
                    GoalObject gObj = GoalForGoalId(gid);
                    if (gObj != null)
                        goals.Add(gObj);
                }
                if (goals.Contains(goal))
                    return constraint;
            }
            return null;
        }


        /// <summary>
        /// Splits the unresolved goals into groups that are linked, directly or through other
        /// goals, by fighting over a particle. Each pass seeds a group with the first remaining
        /// goal and keeps pulling in goals that fight any member. Example: G1 fights G2, G2 fights
        /// G3, G4 fights none, giving [G1, G2, G3] and [G4]. It returns an empty list if there is
        /// no physical system.
        /// </summary>
        public List<GoalObject[]> GetConflictingGoals()
        {
            List<GoalObject[]> rv = new List<GoalObject[]>();
            if (PhysicalSystemWrapper == null)
                return rv;
            double tol = PhysicalSystemWrapper.ParticleTolerance;

            List<GoalObject> unresolved = PhysicalSystemWrapper.GetUnresolvedGoals();

            if (unresolved.Count > 0)
            {
                do
                {
                    GoalObject first = unresolved[0];
                    unresolved.RemoveAt(0);
                    //this is a set of all the goals that conflict
                    //each new conflict is build on the one before it 
                    //until there is no more conflict. new conflicts
                    //are added to unresolved and we iterate until there 
                    //is nothing left in unresolved

                    List<GoalObject> conflicts = new List<GoalObject>();
                    conflicts.Add(first);
                    for (int i = 0; i < conflicts.Count; i++)
                    {
                        GoalObject curGoal = conflicts[i];
                        for (int j = 0; j < unresolved.Count; j++)
                        {
                            GoalObject goal = unresolved[j];
                            if (GoalsAreFighting(curGoal, goal, tol))
                            {
                                conflicts.Add(goal);
                                unresolved.RemoveAt(j);
                                // Stepping back after RemoveAt keeps j on the goal that slid into
                                // the removed slot.
                                j--;
                            }
                        }
                    }
                    rv.Add(conflicts.ToArray());

                } while (unresolved.Count > 0);
            }


            return rv;
        }




        /// <summary>
        /// Two goals fight when they share a particle index and both want to move that particle by
        /// more than the tolerance. Move is indexed in step with PIndex.
        /// </summary>
        bool GoalsAreFighting(GoalObject goalOne, GoalObject goalTwo, double tolerance)
        {
            for (int i = 0; i < goalOne.PIndex.Length; i++)
            {
                for (int j = 0; j < goalTwo.PIndex.Length; j++)
                {
                    if (goalOne.PIndex[i] == goalTwo.PIndex[j]
                        && goalOne.Move[i].Length > tolerance
                        && goalTwo.Move[j].Length > tolerance)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// The native side reports the system's id; an empty GUID or an id not in the registry
        /// gives null.
        /// </summary>
        public PhysicalSystemWrapper PhysicalSystemWrapper
        {
            get
            {
                Guid pSystemId = UnsafeNativeMethods.ConstraintsSolverPhysicalSystemId(cppPtr);
                if (pSystemId != Guid.Empty)
                {
                    PhysicalSystemWrapper rv = null;
                    if (NamedCallbacks.PhysicalSystems.TryGetValue(pSystemId, out rv))
                        return rv;
                }
                return null;
            }
        }


       

        IntPtr cppPtr = IntPtr.Zero;
        bool disposed = false;
        /// <summary>
        /// Repeated calls do nothing after the first, and the handle is zeroed once the native
        /// solver is deleted.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            UnsafeNativeMethods.DeleteConstraintsSolver(cppPtr);
            cppPtr = IntPtr.Zero;
            disposed = true;
        }
    }
}
