/*
 * Describes the core library as a plugin with a fixed id, name and embedded icon. It also
 * registers, once only, every type in this assembly that the IO system accepts as storable,
 * skipping document objects.
 */
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

namespace Grasshopper.Framework
{

    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class GrasshopperCorePlugin : StandardRmaPlugin
    {

        public GrasshopperCorePlugin() : base(new Guid("00000000-390C-4DF5-8778-ECA7227DC7CB"), new Nomen("Grasshopper", "The Grasshopper 2.0 core library."), AbstractIcon.FromResource("GrasshopperLibrary", typeof(Folders)))
        {

        }

        private static int _ioidTypesRegistered;
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void RegisterAllIoIdTypes()
        {
            // The atomic increment lets only the first caller, even among concurrent ones, run the
            // loop. Every later call returns at once, including one made while that loop is still
            // running.
            if (Interlocked.Increment(ref _ioidTypesRegistered) > 1)
                return;

            string reason = default;
            var assembly = Assembly.GetExecutingAssembly();
            foreach (var type in assembly.GetTypes())
            {
                // Types of the document object kind are left out of this registration.
                if (type.IsKindOf(typeof(IDocumentObject)))
                    continue;

                if (!IO.ValidateIStorable(type, ref reason))
                    continue;

                IO.RegisterRestorableType(type);
            }
        }

    }


}
