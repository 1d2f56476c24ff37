/*
 * Records one failure as a location, a required reason, a kind and an optional exception, and
 * turns each FailureKind into two pieces of English text. FormatFailureKind gives a lower-case
 * predicate fragment ending in a full stop, such as "could not be found on the disk.", which reads
 * as the end of a sentence about the failed item. ExplainFailureKind gives a follow-up sentence
 * with what the reader can do about it.
 */
using System;
using System.Linq;

namespace Grasshopper.Framework
{
    public class FailureInfo
    {

        /// <summary>
        /// This is a property, so each access builds a new instance rather than sharing one. Its
        /// null location is replaced by "Unknown location" in the constructor, and its kind takes
        /// the default Unknown.
        /// </summary>
        public static FailureInfo Empty => new FailureInfo(null, "Unknown reasons.");

        /// <summary>
        /// Location and exception may be null, but reason may not. A null location is stored as
        /// "Unknown location", so Location never returns null.
        /// </summary>
        public FailureInfo(string location, string reason, FailureKind kind = FailureKind.Unknown, Exception exception = null)
        {
            // Whitespace-only and empty reasons are rejected along with null. All three raise
            // ArgumentNullException, not ArgumentException.
            if (string.IsNullOrWhiteSpace(reason))
                throw new ArgumentNullException("reason");

            Location = location ?? "Unknown location";
            Reason = reason;
            Exception = exception;
            Kind = kind;
        }

        public string Location { get; }
        public FailureKind Kind { get; }
        public string Reason { get; }
        public Exception Exception { get; }

        /// <summary>
        /// Every listed kind returns a fragment with no subject. A kind with no case here falls
        /// through to the default and yields its enum identifier, so it never throws.
        /// </summary>
        internal static string FormatFailureKind(FailureKind kind)
        {
            switch (kind)
            {
                case FailureKind.NotYetScoped:
                    return "was not yet scoped.";

                case FailureKind.AlreadyFailed:
                    return "had already failed once before.";

                case FailureKind.AlreadyLoaded:
                    return "has already been successfully loaded.";

                case FailureKind.ExpiredLicense:
                    return "has an expired licence.";

                case FailureKind.ConflictingPluginId:
                    return "conflicts with another plugin.";

                case FailureKind.VersioningMismatch:
                    return "was made for a different version of Grasshopper.";

                case FailureKind.MissingPluginInfo:
                    return "lacked plugin descriptor information.";

                case FailureKind.NotAGrasshopperPlugin:
                    return "was not meant to be a Grasshopper plug-in.";

                case FailureKind.ExceptedPluginInfo:
                    return "crashed during loading.";

                case FailureKind.ExceptedTypeHarvest:
                    return "crashed during object instantiation.";

                case FailureKind.MissingFile:
                    return "could not be found on the disk.";

                case FailureKind.NoFileAccess:
                    return "could not be accessed on the disk.";

                case FailureKind.AssemblyNull:
                    return "was not associated with an assembly.";

                case FailureKind.AssemblyReflectionOnly:
                    return "was associated with a reflection-only assembly.";

                case FailureKind.MissingAssemblyManifest:
                    return "has a non-compliant assembly.";

                case FailureKind.Unknown:
                    return "... actually, we don't know why.";

                default:
                    return kind.ToString();
            }
        }

        /// <summary>
        /// Unlike FormatFailureKind, some kinds share one explanation here. A kind with no case
        /// falls back to its enum identifier.
        /// </summary>
        internal static string ExplainFailureKind(FailureKind kind)
        {
            switch (kind)
            {
                // These three kinds all come from the loading code calling things in the wrong
                // order or state, so they share one explanation.
                case FailureKind.NotYetScoped:
                case FailureKind.AlreadyLoaded:
                case FailureKind.AlreadyFailed:
                    return "This means whatever code was responsible for loading it did not follow the correct procedures.";

                case FailureKind.ExpiredLicense:
                    return "You'll have to either update your licence or install a newer version of this plug-in.";

                case FailureKind.ConflictingPluginId:
                    return "You have two different plug-ins with the same ID. One of these must be removed.";

                case FailureKind.VersioningMismatch:
                    return "You'll need to either update the plugin or Grasshopper until both are compatible with each other.";

                case FailureKind.MissingPluginInfo:
                    return "This file may not have been meant as a Grasshopper plug-in.";

                case FailureKind.NotAGrasshopperPlugin:
                    return "This assembly does not reference any Grasshopper functionality.";

                // Both exception kinds are crashes inside the plug-in's own code, so they share
                // the same advice.
                case FailureKind.ExceptedPluginInfo:
                case FailureKind.ExceptedTypeHarvest:
                    return "The developer of the plug-in must fix this crash.";

                case FailureKind.MissingFile:
                    return "It's possible the plug-in file was deleted from your machine before it could be loaded. Hopefully this was a one-off problem.";

                case FailureKind.NoFileAccess:
                    return "The plug-in will need to be moved to a folder which allows for the loading of code, or possibly you need to sign in using a more permissive account..";

                case FailureKind.AssemblyNull:
                    return "This means some code attempted to load this plug-in directly from memory, but did not supply an actual instance of it.";

                case FailureKind.AssemblyReflectionOnly:
                    return "This means the code which loaded the plug-in assembly chose the wrong mode.";

                case FailureKind.MissingAssemblyManifest:
                    return "This may mean the plug-in file has been damaged, or maybe the file is not compliant with the .NET framework Grasshopper uses.";

                case FailureKind.Unknown:
                    return "Since there is no known reason for the failure, there is no further information.";

                default:
                    return kind.ToString();
            }
        }

    }

}
