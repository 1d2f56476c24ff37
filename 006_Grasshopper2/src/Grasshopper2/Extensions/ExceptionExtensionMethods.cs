/*
 * Inspects exceptions: it searches flattened AggregateExceptions for an inner exception of a given
 * type, treats task and operation cancellations (directly or wrapped) as cancellation, and parses
 * a version and service-release pair from the suffix of a missing entry point's method name.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime;

namespace Grasshopper2.Extensions
{
    public static class ExceptionExtensionMethods
    {
        public static bool Contains<T>(this AggregateException aggregate) where T : Exception
        {
            return Contains<T>(aggregate, out _);
        }

        /// <summary>
        /// Flattening first means exceptions nested in inner aggregates are searched too. The first
        /// match in order is returned, and a null aggregate yields false with a null exception.
        /// </summary>
        public static bool Contains<T>(this AggregateException aggregate, out T exception) where T : Exception
        {
            exception = null;
            if (aggregate is null)
                return false;

            aggregate = aggregate.Flatten();

            foreach (var inner in aggregate.InnerExceptions)
            {
                var match = inner as T;
                if (match is null)
                    continue;

                exception = match;
                return true;
            }

            return false;
        }

        public static bool IsCancellationException(this Exception exception)
        {
            if (exception is null)
                return false;

            if (exception is TaskCanceledException)
                return true;

            // This is what we throw when a cancellation token is set.
            if (exception is OperationCanceledException)
                return true;

            // An aggregate counts as a cancellation if any flattened inner exception is a task or
            // operation cancellation, even when other failures sit alongside it.
            if (exception is AggregateException aggregate)
            {
               if (Contains<TaskCanceledException>(aggregate)) return true;
               if (Contains<OperationCanceledException>(aggregate)) return true;
            }
            
            return false;
        }

        /// <summary>
        /// Attempts to extract the Rhino version and service release encoded in the
        /// name of the missing entry point, which ends with "_R{version}SR{release}".
        /// </summary>
        public static bool ExtractRhinoVersion(this EntryPointNotFoundException exception,
            out int rhinoVersion, out int rhinoServiceRelease)
        {
            rhinoVersion = -1;
            rhinoServiceRelease = -1;

            var name = exception.TargetSite.Name;
            var i = name.LastIndexOf("_R");
            if (i < 0)
                return false;

            var versions = name.Substring(i + 2).Split(
                new []{"SR"}, StringSplitOptions.RemoveEmptyEntries);
            // Anything other than exactly two non-empty parts, such as a missing SR suffix, is
            // rejected.
            if (versions.Length != 2)
                return false;
            if (!int.TryParse(versions[0], out rhinoVersion))
                return false;
            if (!int.TryParse(versions[1], out rhinoServiceRelease))
                return false;

            return true;
        }
    }
}
