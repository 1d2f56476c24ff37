using System;
using System.Linq;

namespace DocumentationPlatform
{
    /// <summary>
    /// Stores extension methods related to the <see cref="ProcessState"/> enumeration.
    /// </summary>
    public static class ProcessStates
    {
        /// <summary>Determines whether this state represents a state other than the usual progression.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns><see langword="true"/> if this state is unusual; otherwise, <see langword="false"/>.</returns>
        public static bool IsAnomalous(this ProcessState state) =>
            state == ProcessState.Rewrite || state == ProcessState.Postpone;

        /// <summary>Gets the position of this state in the progression.</summary>
        /// <param name="state">The process state value to get the progression position from.</param>
        /// <returns>
        /// An integer in the range of zero to four. Four represents <see cref="ProcessState.Finished"/>,
        /// three represents <see cref="ProcessState.Review"/>, two represents <see cref="ProcessState.Proof"/>,
        /// one represents <see cref="ProcessState.Write"/>, and zero represents <see cref="ProcessState.Create"/>.
        /// All other states return -1.
        /// </returns>
        public static int Progress(this ProcessState state) =>
            state switch
            {
                ProcessState.Create => 0,
                ProcessState.Write => 1,
                ProcessState.Proof => 2,
                ProcessState.Review => 3,
                ProcessState.Finished => 4,
                _ => -1,
            };
    }
}
