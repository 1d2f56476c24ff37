/*
 * Holds a solver particle system with its goal list and runs it in passes. AddGoal registers goals
 * and may queue extra temporary goals. Solve optionally steps blended goals through fractions up
 * to 1, and each step first iterates with the temporary goals added to the goal list, then again
 * without them. IsSolved and GetUnresolvedGoals compare the Move vectors left by the last
 * iteration with the particle tolerance, and FindOrAddParticle merges points closer than that
 * tolerance into one particle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Rhino.Geometry;
using KangarooSolver;

namespace ConstraintsUI.KangarooWrapper
{
    internal class PhysicalSystemWrapper
    {
        public PhysicalSystem PhysicalSystem { get; private set; } = new PhysicalSystem();
        public double ParticleTolerance
        {
            get
            {
                return particleTolerance;
            }
        }
        /// <summary>
        /// StepIteration stops once PhysicalSystem.GetvSum() is at or below this value, or after
        /// MaxIterations steps.
        /// </summary>
        public double SolverTolerance { get; set; } = 1e-12;
        public int MaxIterations { get; set; } = 30;
        /// <summary>
        /// When false, the temporary goals stay queued but never take part in solving.
        /// </summary>
        public bool UseTemporaryGoals { get; set; } = true;

        /// <summary>
        /// Distance under which points share a particle and under which a goal's moves count as
        /// solved.
        /// </summary>
        private double particleTolerance = 0.001;

        private List<IGoal> goals = new List<IGoal>();
        /// <summary>
        /// Goals put in the goal list only for the first pass of each solve step; they stay queued
        /// until removed or cleared.
        /// </summary>
        private List<GoalObject> temporaryGoals = new List<GoalObject>();

        public PhysicalSystemWrapper(double particleTolerance)
        {
            this.particleTolerance = particleTolerance;
        }

        public void AddTemporaryGoal(GoalObject goal)
        {
            temporaryGoals.Add(goal);
        }

        public void RemoveTemporaryGoal(GoalObject goal)
        {
            temporaryGoals.Remove(goal);
        }

        private void AddTemporaryGoalsToSystem()
        {
            foreach (GoalObject goal in temporaryGoals)
            {
                AddGoal(goal);
            }
        }

        private void RemoveTemporaryGoalsFromSystem()
        {
            foreach (GoalObject goal in temporaryGoals)
            {
                RemoveGoal(goal);
            }
        }

        public void ClearTemporaryGoals()
        {
            temporaryGoals.Clear();
        }

        public void AddGoal(GoalObject goal)
        {
            //Handle arc goals specially
            if (goal is KangarooSolver.Goals.ArcGoal arcGoal)
            {
                //Lock arc in orientation and scale
                var startLine = new Line(PhysicalSystem.Particles[arcGoal.PIndex[0]].Position, PhysicalSystem.Particles[arcGoal.PIndex[1]].Position);
                // For a goal of the solver library's ArcGoal type, PIndex[0] is the common end of
                // two lines to PIndex[1] and PIndex[2]. Their current lengths, the angle between
                // them in the goal's plane, and PIndex[0]'s position are each held within the
                // particle tolerance by temporary goals.
                var endLine = new Line(PhysicalSystem.Particles[arcGoal.PIndex[0]].Position, PhysicalSystem.Particles[arcGoal.PIndex[2]].Position);
                LengthLimited startLengthGoal = new LengthLimited(arcGoal.PIndex[0], arcGoal.PIndex[1], startLine.Length,
                    particleTolerance);
                AddTemporaryGoal(startLengthGoal);
                LengthLimited endLengthGoal = new LengthLimited(arcGoal.PIndex[0], arcGoal.PIndex[2], endLine.Length,
                    particleTolerance);
                AddTemporaryGoal(endLengthGoal);
                AngleLimited angleGoal = new AngleLimited(arcGoal.PIndex[0], arcGoal.PIndex[1],
                    arcGoal.PIndex[0], arcGoal.PIndex[2], arcGoal.plane,
                    Vector3d.VectorAngle(startLine.Direction, endLine.Direction, arcGoal.plane),
                    particleTolerance);
                AddTemporaryGoal(angleGoal);
                var pullGoalNonTemp = new KangarooSolver.Goals.PullToPointLimited(arcGoal.PIndex[0],
                    PhysicalSystem.Particles[arcGoal.PIndex[0]].Position, particleTolerance, 1.0);
                AddTemporaryGoal(pullGoalNonTemp);
            }

            goals.Add(goal);
            // Goals built from positions rather than indices get particle indices here, matched
            // within the particle tolerance.
            if (goal.PIndex == null || goal.PIndex.Length == 0)
            {
                PhysicalSystem.AssignPIndex(goal, particleTolerance);
            }
        }

        public bool RemoveGoal(GoalObject goal)
        {
            // Only the goal list changes; temporary goals queued for an arc goal stay until
            // removed or cleared.
            return goals.Remove(goal);
        }

        public bool Solve()
        {
            bool solved = true;
            // With no goals nothing is stepped and the result is true.
            if (goals.Count > 0)
            {
                //Handle blenders
                var blenders = KangarooGoalBlender.BlendersForGoals(this, goals).Where(x => x.NeedsBlend()).ToArray();

                if (blenders.Length > 0)
                {
                    // The blender wanting the most steps sets the count for all: with 4 steps,
                    // every blender is set to 0.25, 0.5, 0.75 and 1.0 in turn, one solve step
                    // each. The first failing step ends the loop.
                    var numSteps = blenders.Select(x => x.DesiredSteps()).Max();

                    for (int i = 0; i < numSteps; i++)
                    {
                        var t = (i + 1.0) / numSteps;
                        foreach (var blender in blenders)
                        {
                            blender.SetCurrentStep(t);
                        }
                        solved = ExecuteSolveStep();
                        if (!solved)
                            break;
                    }
                }
                else
                {
                    solved = ExecuteSolveStep();
                }
            }
            return solved;
        }

        private bool ExecuteSolveStep()
        {
            bool solved = true;
            // The temporary goals take part only in this first pass and are removed before the
            // second, so they shape the start of the step but not its end.
            if (UseTemporaryGoals)
            {
                AddTemporaryGoalsToSystem();
                solved = StepIteration();
                RemoveTemporaryGoalsFromSystem();
            }
            // The second pass runs only when the first did not throw.
            if (solved)
            {
                solved = StepIteration();
            }
            return solved;
        }

        private bool StepIteration()
        {
            bool solved = false;
            try
            {
                int iterations = 0;
                // At least one step always runs. Reaching MaxIterations above SolverTolerance
                // still returns true; only an exception gives false.
                do
                {
                    PhysicalSystem.Step(goals, false, SolverTolerance);
                    iterations++;
                }
                while (PhysicalSystem.GetvSum() > SolverTolerance && iterations < MaxIterations);
                solved = true;
            }
            catch (Exception)
            {
                solved = false;
            }
            return solved;
        }

        public bool IsSolved()
        {
            foreach (IGoal goal in goals)
            {
                // These are the goal types AddGoal uses for temporary goals, so they are left out
                // of the check.
                if (goal is KangarooSolver.Goals.PullToPointLimited || goal is LengthLimited || goal is AngleLimited)
                {
                    continue;
                }
                if (!GoalSolved(goal))
                {
                    return false;
                }
            }
            return true;
        }

        private bool GoalSolved(IGoal goal)
        {
            // Uses the Move vectors from the goal's last Calculate call; any one longer than the
            // particle tolerance fails the goal.
            foreach (Vector3d translation in goal.Move)
            {
                if (translation.Length > particleTolerance)
                {
                    return false;
                }
            }
            return true;
        }

        public List<GoalObject> GetUnresolvedGoals()
        {
            List<GoalObject> unresolved = new List<GoalObject>();
            foreach (IGoal goal in goals)
            {
                // Unlike IsSolved, this skips no goal type, but only GoalObject instances are
                // checked.
                if (goal is GoalObject goalObject)
                {
                    if (!GoalSolved(goalObject))
                    {
                        unresolved.Add(goalObject);
                    }
                }
            }
            return unresolved;
        }

        public int FindOrAddParticle(Point3d point)
        {
            // A point within the particle tolerance of an existing particle reuses it; otherwise a
            // particle of mass 1.0 is appended and gets the last index.
            int index = PhysicalSystem.FindParticleIndex(point, particleTolerance, false);
            if (index == -1)
            {
                PhysicalSystem.AddParticle(point, 1.0);
                index = PhysicalSystem.Particles.Count - 1;
            }
            return index;
        }

        public Point3d[] PointsFromParticleIndices(IEnumerable<int> indices)
        {
            List<Point3d> points = new List<Point3d>();
            foreach (int index in indices)
            {
                points.Add(PhysicalSystem.Particles[index].Position);
            }
            return points.ToArray();
        }

        #region Debug
        public void WritePhysicalSystemDebugInfo(string path)
        {
            // Overwrites the file at path with one x,y,z line per particle, then each goal's type
            // name followed by its particle indices, one per line.
            using (StreamWriter outputFile = new StreamWriter(path))
            {
                outputFile.WriteLine("Particle Positions:");
                for (int i = 0; i < PhysicalSystem.Particles.Count; i++)
                {
                    outputFile.Write(PhysicalSystem.Particles[i].Position.X);
                    outputFile.Write(",");
                    outputFile.Write(PhysicalSystem.Particles[i].Position.Y);
                    outputFile.Write(",");
                    outputFile.WriteLine(PhysicalSystem.Particles[i].Position.Z);
                }
                outputFile.WriteLine("Goals:");
                for (int i = 0; i < goals.Count; i++)
                {
                    IGoal goal = goals[i];
                    outputFile.WriteLine(goal.GetType().Name);
                    outputFile.WriteLine("PIndices:");
                    for (int j = 0; j < goal.PIndex.Length; j++)
                    {
                        outputFile.WriteLine(goal.PIndex[j]);
                    }
                }
            }
        }
        #endregion
    }
}
