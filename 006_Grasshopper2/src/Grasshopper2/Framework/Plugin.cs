/*
 * Serves as the base class for plugins. It supplies plugin metadata and collects, registers and
 * records the types its assembly offers. Id, name, info and version either come from the
 * constructor or are read lazily from the attributes of the concrete plugin's assembly, with fixed
 * fallbacks, and are then cached in fields. HarvestTypes runs once per instance. It gathers and
 * sorts the types, then passes one shared copy through a fixed sequence of harvesters for IO,
 * migration, arithmetic, conversion, assistant, function and object registries. Harvesters built
 * on Execute null out each type they claim, so later harvesters skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Runtime.InteropServices;

using Rhino.PlugIns;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Extensions;
using Grasshopper2.Diagnostics;
using Grasshopper2.Framework;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;

using GrasshopperIO;
using System.Collections.Concurrent;
using System.IO;

namespace Grasshopper2.Framework
{
    public abstract class Plugin
    {
        #region Fields

        private string _name;
        private string _info;
        private Version _version;
        private Assembly _assembly;
        /// <summary>
        /// All harvested types, sorted with TypeComparer. OwnsDataType relies on that order for its
        /// binary search.
        /// </summary>
        private Type[] _types;
        /// <summary>
        /// The document object types that registered successfully; HarvestObjects sets this field.
        /// </summary>
        private Type[] _objects;
        /// <summary>
        /// Migrator and migration table types that registered at least one migrator.
        /// </summary>
        private Type[] _migrators;
        /// <summary>
        /// Guid.Empty means the id has not been read yet, so it is looked up from the assembly on
        /// demand.
        /// </summary>
        private Guid _id = Guid.Empty;

        #endregion

        #region Constructors

        protected Plugin()
        { }

        /// <summary>
        /// A plugin whose id, name, info and version are given rather than read from its assembly.
        /// </summary>
        protected Plugin(Guid id, UI.Nomen nomen, Version version)
        {
            // Values supplied here take precedence, because each property returns its field before
            // consulting attributes. A null nomen leaves name and info to be read from the
            // assembly.
            _id = id;
            _name = nomen?.Name;
            _info = nomen?.Info;
            _version = version;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Guid attribute of the Plug-In assembly.
        /// </summary>
        public Guid Id
        {
            get
            {
                lock(this)
                {
                    Guid id = _id;
                    if (id != Guid.Empty)
                        return id;
                    
                    // A missing or unparsable GuidAttribute yields Guid.Empty. That value is not
                    // cached, so the next call tries the parse again.
                    if (!Guid.TryParse(Assembly.GetCustomAttribute<GuidAttribute>()?.Value, out id ))
                        return Guid.Empty;

                    _id = id;
                    return _id;
                }
            }
        }

        public virtual string Name
        {
            get
            {
                if (_name != null)
                    return _name;

                // Falls back from the title attribute to the assembly file name, then to a fixed
                // placeholder. The result is cached, so the lookup runs only once.
                string name = Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;

                if (string.IsNullOrWhiteSpace(name))
                {
                    // Any exception while reading the location is ignored, and the placeholder is
                    // used instead.
                    try
                    {
                        name = Path.GetFileNameWithoutExtension(Assembly.Location);
                    }
                    catch
                    { }
                }

                if (string.IsNullOrWhiteSpace(name))
                    name = "Unnamed Plugin";

                _name = name;
                return name;
            }
        }
        
        public virtual string Info
        {
            get 
            {
                if (_info != null)
                    return _info;

                // A missing or blank description becomes a placeholder, cached like the name.
                string info = Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
                if (string.IsNullOrWhiteSpace(info))
                    info = "Mystery Plugin";

                _info = info;
                return info;
            }
        }
        
        public virtual Version Version
        {
            get
            {
                if (_version != null)
                    return _version;

                // A missing or unparsable file version becomes 2.0.0.0.
                if (!Version.TryParse(Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version, out Version version))
                    version = new Version(2,0,0,0);

                _version = version;
                return version;
            }
        }

        public virtual IIcon Icon
        {
            get
            {
                return null;
            }
        }
                
        public virtual string Author
        {
            get
            {
                // The Rhino plug-in description attribute wins over the assembly company. This
                // implementation falls back to an empty string, so it never returns null.
                string author = PlugInDescription(DescriptionType.Authors);
                if (!string.IsNullOrWhiteSpace(author))
                    return author;
                
                return Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
            }
        }

        public virtual string Contact
        {
            get
            {
                return PlugInDescription(DescriptionType.ContactInfo);
            }
        }
        
        public virtual string Copyright
        {
            get
            {
                // Whether the text comes from the attribute or is built from Author, every {now}
                // in it is replaced with the current UTC year. This means the attribute itself may
                // also contain the placeholder.
                string copyright = Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
                if(string.IsNullOrWhiteSpace(copyright))
                    copyright = "Copyright © {now} " + Author;

                return copyright.Replace("{now}", DateTime.UtcNow.Year.ToString());
            }
        }

        public virtual string Website
        {
            get
            {
                return PlugInDescription(DescriptionType.WebSiteUrl);
            }
        }

        protected string PlugInDescription(DescriptionType kind)
        {
            // The first attribute of the requested kind wins. A null value, or no matching
            // attribute, gives an empty string rather than null.
            foreach(var plugAttr in Assembly.GetCustomAttributes<PlugInDescriptionAttribute>())
            {
                if (plugAttr.DescriptionType == kind)
                    return plugAttr.Value ?? string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Each member name matches a public metadata property of the same name, which IsOverridden
        /// looks up by name.
        /// </summary>
        internal enum Metadatum { Name, Info, Author, Contact, Website, Copyright }

        internal bool IsSpecified(Metadatum item)
        {
            // A plugin that declares its own values through Name/Info/Author/...
            // is specified regardless of the attributes.
            if (IsOverridden(item.ToString()))
                return true;
            // For name and author, an attribute value equal to the assembly's simple name counts
            // as unspecified. For example, title Foo in assembly Foo returns false.
            string assemblyName = Assembly.GetName().Name;
            switch (item)
            {
                case Metadatum.Name:
                    string title = Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
                    return !string.IsNullOrWhiteSpace(title) && !string.Equals(title, assemblyName, StringComparison.Ordinal);
                case Metadatum.Info:
                    return !string.IsNullOrWhiteSpace(Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description);
                case Metadatum.Author:
                    if (!string.IsNullOrWhiteSpace(PlugInDescription(DescriptionType.Authors)))
                        return true;
                    string company = Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
                    return !string.IsNullOrWhiteSpace(company) && !string.Equals(company, assemblyName, StringComparison.Ordinal);
                case Metadatum.Contact:
                    return !string.IsNullOrWhiteSpace(PlugInDescription(DescriptionType.ContactInfo));
                case Metadatum.Website:
                    return !string.IsNullOrWhiteSpace(PlugInDescription(DescriptionType.WebSiteUrl));
                case Metadatum.Copyright:
                    return !string.IsNullOrWhiteSpace(Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright);
            }
            // Reached only for values outside the enum's named members, since each named case
            // returns above.
            return true;
        }

        private bool IsOverridden(string propertyName)
        {
            // The getter found on the runtime type is declared by Plugin unless a derived class
            // overrides the property. Any override therefore counts as specified, whatever it
            // returns.
            MethodInfo getter = GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public)?.GetGetMethod();
            return getter != null && getter.DeclaringType != typeof(Plugin);
        }

        /// <summary>
        /// True when the plugin is currently loaded in the plugin server.
        /// </summary>
        public bool Loaded()
        {
            Plugins state = PluginServer.State;
            // Compares by Id, so a different instance with the same id also counts as loaded. A
            // null state or a null list means not loaded.
            return state != null && state.LoadedPlugins != null && state.LoadedPlugins.Any(lp => lp.Id == this.Id);
        }

        public virtual string LicenceDescription
        {
            get => string.Empty;
        }

        /// <summary>User licence information.</summary>
        public static string DefaultLicence => 
            (Rhino.RhinoApp.LicenseExpires ? "Expiring" : "Perpetual") + ", " +
            (Rhino.RhinoApp.IsLicenseValidated ? "validated" : "non-validated")  + " licence assigned to " +
            Rhino.RhinoApp.LicenseUserName + " on behalf of " + 
            Rhino.RhinoApp.LicenseUserOrganization + ".";

        public virtual string LicenceAgreement
        {
            get => string.Empty;
        }

        public Assembly Assembly
        {
            get
            {
                // Uses the assembly of the runtime type, so attributes come from the concrete
                // plugin's assembly, not from this base class.
                Assembly asm = _assembly;
                if (asm != null)
                    return asm;
                asm = GetType().Assembly;
                _assembly = asm;
                return asm;
            }
        }

        public string Location
        {
            get => Assembly.Location;
        }
        
        public virtual string DocumentationFolder
        {
            get 
            {
                // Search order: a Documentation or Docs folder beside the assembly; the same after
                // stepping out of a target framework folder; the same after stepping out of a bin
                // folder. Last comes the common root of the documentation files below the folder
                // reached. For an assembly in Plugin/bin/net8.0, the checks run in
                // Plugin/bin/net8.0, then Plugin/bin, then Plugin.
                string asmLocation = Location;
                if (string.IsNullOrWhiteSpace(asmLocation))
                    return null;

                string asmFolder = Path.GetDirectoryName(asmLocation);
                if (!Directory.Exists(asmFolder))
                    return null;
                
                // A top level folder named either 'Documentation' or 'Docs' in the plugin assembly folder.
                if (FindDocumentationFolder(asmFolder, out string docsFolder))
                    return docsFolder;

                // If the target framework leaf folder is supplied, back out of it.
                DirectoryInfo asmDir = new DirectoryInfo(asmFolder);

                // Exact target framework names. Any other name starting with net is handled the
                // same way by the next branch.
                if (string.Equals(asmDir.Name, "net48", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(asmDir.Name, "net7.0", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(asmDir.Name, "net8.0", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(asmDir.Name, "net9.0", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(asmDir.Name, "net10.0", StringComparison.OrdinalIgnoreCase))
                {
                    asmFolder = asmDir.Parent.FullName;
                    asmDir = new DirectoryInfo(asmFolder);

                    if (FindDocumentationFolder(asmFolder, out docsFolder))
                        return docsFolder;
                }
                else if (asmDir.Name.StartsWith("net", StringComparison.OrdinalIgnoreCase))
                {
                    // Not an exact match checked above, must be some micro variation (e.g. net7.0-windows7.0).
                    asmFolder = asmDir.Parent.FullName;
                    asmDir = new DirectoryInfo(asmFolder);
                    if (FindDocumentationFolder(asmFolder, out docsFolder))
                        return docsFolder;
                }

                // When in a bin folder, back out of it.
                if (string.Equals(asmDir.Name, "bin", StringComparison.OrdinalIgnoreCase))
                {
                    // The bin check looks at the folder reached by the framework step, so a
                    // bin/net8.0 layout is unwound two levels.
                    asmFolder = asmDir.Parent.FullName;
                    asmDir = new DirectoryInfo(asmFolder);
                    if(FindDocumentationFolder(asmFolder, out docsFolder))
                        return docsFolder;
                }

                // In absence of top level folder, crawl the
                // assembly folder for a common root that contains documentation files
                string baseFolder = null;

                // Component spec files.
                foreach (string specFile in Directory.EnumerateFiles(asmFolder, "*.spec", SearchOption.AllDirectories))
                    baseFolder = (baseFolder ?? (Path.GetDirectoryName(specFile))).CommonOverlap(Path.GetDirectoryName(specFile));

                // Component terminology files.
                foreach (string termFile in Directory.EnumerateFiles(asmFolder, "*.term", SearchOption.AllDirectories))
                    baseFolder = (baseFolder ?? (Path.GetDirectoryName(termFile))).CommonOverlap(Path.GetDirectoryName(termFile));

                // Component topic files.
                foreach (string topicFile in Directory.EnumerateFiles(asmFolder, "*.topic", SearchOption.AllDirectories))
                    baseFolder = (baseFolder ?? (Path.GetDirectoryName(topicFile))).CommonOverlap(Path.GetDirectoryName(topicFile));

                // The spec, term and topic files are folded through CommonOverlap. The fold starts
                // from the first file's own directory. With no such files, baseFolder stays null
                // and is passed on as it is.
                return Folders.SanitizeFolder(baseFolder);
            }
        }

        private static bool FindDocumentationFolder(string baseFolder, out string docsFolder)
        {
            // A top level folder named either 'Documentation' or 'Docs' in the given folder.
            docsFolder = Folders.SanitizeFolder(baseFolder) + "Documentation" + Path.DirectorySeparatorChar;
            // Documentation is preferred over Docs when both exist.
            if (Directory.Exists(docsFolder))
                return true;
            
            docsFolder = Folders.SanitizeFolder(baseFolder) + "Docs" + Path.DirectorySeparatorChar;
            if (Directory.Exists(docsFolder))
                return true;

            // The out value is null when neither folder exists.
            docsFolder = null;
            return false;
        }

        #endregion

        /// <summary>
        /// Is used to return all the DocumentObject types this plugin has.
        /// These include Components, Widgets, etc.
        /// Plugin must have an empty constructor for it to be included in result.
        /// </summary>
        public IEnumerable<Type> PluginDocumentObjectTypes
        {
            get
            {
                // The sequence is lazy, so _objects is read when the sequence is iterated, not
                // when the property is read.
                for(int i=0; i < _objects.Length;i++) 
                    yield return _objects[i];
            }
        }

        public bool OwnsObject(Type type)
        {
            // Returns false when no objects are recorded. Otherwise it does a linear search by
            // reference.
            if (_objects.IsNullOrEmpty())
                return false;

            for (int i = 0; i < _objects.Length; i++)
                if (_objects[i] == type) 
                    return true;
            return false;
        }

        /// <summary>
        /// Return true if type is one of the Types defined by this plugin.
        /// </summary>
        public bool OwnsDataType(Type type)
        {
            // Binary search is valid only because _types was sorted with this same comparer in
            // HarvestTypes.
            return (Array.BinarySearch<Type>(_types, type, _typeComparer) >= 0);
        }

        /// <summary>
        /// Return true if type is one of the Types defined by this plugin.
        /// </summary>
        public bool OwnsAssistant(Type type)
        {
            return (Array.BinarySearch<Type>(_types, type, _typeComparer) >= 0);
        }

        /// <summary>
        /// Plug-ins override this property to provide additional exported type satellite assemblies
        /// to cover any other types a plugin might have that are not in the main exported types.
        /// </summary>
        protected virtual Assembly[] SatelliteAssemblies
        {
            get
            {
                // No satellites by default. Only the public exported types of each satellite are
                // harvested.
                return Array.Empty<Assembly>();
            }
        }

        /// <summary>
        /// All types defined by this plug-in. 
        /// Includes Types for DocumentObjects, Parameters, etc.
        /// </summary>
        public IEnumerable<Type> ExportedTypes 
        {
            get
            {
                for (int i = 0; i < _types.Length; i++)
                    yield return _types[i];
            }
        }
        
        #region Harvesting

        internal void HarvestTypes()
        {
            // Replacing null with an empty array inside the lock marks harvesting as begun, so a
            // second call returns at once. Until the sorted list is assigned below, callers see
            // that empty array. The lock object is static, so this check is serialised across all
            // plugin instances.
            lock (_typeComparer)
            {
                if (_types == null)
                    _types = System.Array.Empty<Type>();
                else
                    return;
            }

            var list = new List<Type>(100);

            // Grasshopper type
            if (Assembly.FullName.Equals(Assembly.GetAssembly(typeof(Maths)).FullName))
            {
                // Grasshopper's own assembly contributes all its defined types, including
                // non-public ones. Other assemblies contribute only their public exported types.
                list.AddRange(Assembly.DefinedTypes);
            }
            else
            {
                list.AddRange(Assembly.ExportedTypes);
            }

            // Plugins may register additional assemblies to export plugin type objects from.
            Assembly[] sataAsm = this.SatelliteAssemblies;
            // A null satellite array is tolerated and skipped.
            if (sataAsm != null)
                foreach (var sat in sataAsm)
                    list.AddRange(sat.GetExportedTypes());

            _types = list.ToArray();
            // Sorted by assembly name and then by type name, so the ownership checks can binary
            // search.
            Array.Sort(_types, _typeComparer);

            // The harvesters share one copy, so the types they null out leave the sorted _types
            // untouched. The order of the calls below decides which harvester claims a type first.
            Type[] pending = _types.Duplicate();
            HarvestIoTypes(pending);
            // Migrator harvesting removes no types, so a migrator type remains visible to the
            // harvesters after it.
            HarvestMigrators(pending);
            HarvestArithmetic(pending);
            HarvestConversions(pending);
            HarvestAssistants(pending);
            HarvestFunctions(pending);
            // Objects come last, so types already claimed as repositories, assistants or functions
            // are not registered as document objects.
            HarvestObjects(pending);

            try
            {
                // Runs after all built-in harvesting. An exception from the override is logged and
                // does not escape HarvestTypes.
                this.HarvestCustomTypes();
            }
            catch(Exception ex)
            {
                Logger.Add(ex, "Plugin.HarvestCustomTypes");
            }
        }

        private void HarvestObjects(Type[] types)
        {
            // Execute runs the callback in parallel, hence the concurrent bag. The recorded order
            // therefore need not match the type order.
            ConcurrentBag<Type> success = new ConcurrentBag<Type>();
            Execute<IDocumentObject>(types, true,
                (t) =>
                {
                    if (ObjectProxies.RegisterObject(t, this))
                    {
                        success.Add(t);
                        return true;
                    }
                    return false;
                });
            _objects = success.ToArray();
        }

        private void HarvestMigrators(Type[] types)
        {
            List<Type> success = new List<Type>();
            // Each of the three migrator interfaces is checked separately, and only types that
            // register are recorded.
            foreach (Type type in Harvest<IMigrateDocObject>(types, true))
            {
                if (ObjectProxies.RegisterMigrator(type))
                    success.Add(type);
            }
            foreach (Type type in Harvest<IMigrateComponent>(types, true))
            {
                if (ObjectProxies.RegisterMigrator(type))
                    success.Add(type);
            }
            foreach (Type type in Harvest<IMigrateParameter>(types, true))
            {
                if (ObjectProxies.RegisterMigrator(type))
                    success.Add(type);
            }
            foreach (Type type in Harvest<IMigrationTable>(types, true))
            {
                try
                {
                    // Create the table and register its migrators.
                    if (!(System.Activator.CreateInstance(type) is IMigrationTable table))
                        continue;
                    bool any = false;
                    foreach (IMigrateBase converter in table.CreateMigrators())
                    {
                        if (ObjectProxies.RegisterMigrator((object)converter))
                            any = true;
                    }
                    if (any)
                        success.Add(type);
                }
                catch(Exception ex)
                {
                    // A failure in one table is logged, and the remaining tables are still
                    // processed.
                    Logger.Add(ex, "Plugin.HarvestMigrators(" + type.Name + ")");
                }
            }
            _migrators = success.ToArray();
        }

        private void HarvestFunctions(Type[] types)
        {
            Execute<Grasshopper2.Types.Functions.Function>(types, false,
                (t) =>
                {
                    // Function types need no parameterless constructor here. The registry's result
                    // decides whether the type is claimed.
                    return FunctionProxies.RegisterObject(t, this);
                });
        }

        private void HarvestIoTypes(Type[] types)
        {
            // Works on its own copy and always returns false, so no type is removed from the
            // shared pending array. Each storable type that validates is registered as restorable.
            Execute<IStorable>(types.Duplicate(), false, (t) =>
            {
                if (GrasshopperIO.IO.ValidateIStorable(t, out string _))
                    GrasshopperIO.IO.RegisterRestorableType(t);

                return false;
            });
        }

        private void HarvestAssistants(Type[] types)
        {
            Execute<ITypeAssistant>(types, true,
                (t) =>
                {
                    // This pass registers an instance under every assistant interface it
                    // implements and always claims the type. The curve and surface passes below
                    // therefore only see types that do not implement ITypeAssistant.
                    object instance = Activator.CreateInstance(t);
                    if (instance is ITypeAssistant assistant)
                        TypeAssistantServer.Register(assistant);
                    if (instance is ICurveAssistant crvAssistant)
                        TypeAssistantServer.Register(crvAssistant);
                    if (instance is ISurfaceAssistant srfAssistant)
                        TypeAssistantServer.Register(srfAssistant);
                    return true;
                });

            Execute<ICurveAssistant>(types, true,
                (t) =>
                {
                    object instance = Activator.CreateInstance(t);
                    if (Activator.CreateInstance(t) is ICurveAssistant crvAssistant)
                        TypeAssistantServer.Register(crvAssistant);
                    if (instance is ISurfaceAssistant srfAssistant)
                        TypeAssistantServer.Register(srfAssistant);
                    return true;
                });

            Execute<ISurfaceAssistant>(types, true,
                (t) =>
                {
                    if (Activator.CreateInstance(t) is ISurfaceAssistant assistant)
                        TypeAssistantServer.Register(assistant);
                    return true;
                });
        }
        
        private void HarvestArithmetic(Type[] types)
        {
            Execute<ArithmeticRepository>(types, false,
                (t) =>
                {
                    // The type is claimed only when AddRepository reports more than zero.
                    return Arithmetic.AddRepository(t) > 0;
                });
        }

        private void HarvestConversions(Type[] types)
        {
            Execute<ConversionRepository>(types, true,
                (t) =>
                {
                    // An instance is created to register its delegates. A repository that
                    // registers none is left for later harvesters.
                    return Activator.CreateInstance(t) is ConversionRepository conversions && conversions.RegisterAllDelegates() > 0;
                });
        }
        
        #endregion

        private static Type[] Harvest<T>(Type[] types, bool requireEmptyConstructor)
        {
            // Runs in parallel and leaves the array untouched. The returned order need not follow
            // the input order.
            var success = new ConcurrentBag<Type>();

            System.Threading.Tasks.Parallel.For(0, types.Length,
                (i) =>
                {
                    Type type = types[i];
                    if (type.IsKindOf(typeof(T)) && type.IsConstructible())
                    {
                        // With the flag set, types lacking a parameterless constructor are
                        // dropped, since some callers create them through Activator.
                        if (requireEmptyConstructor && !type.HasEmptyConstructor())
                            return;

                        success.Add(types[i]);
                    }
                });

            return success.ToArray();
        }

        private static void Execute<T>(Type[] types, bool requireEmptyConstructor, Func<Type, bool> executeMethod)
        {
            Type typeOfT = typeof(T);
            System.Threading.Tasks.Parallel.For(0, types.Length,
                (i) =>
                {
                    Type type = types[i];
                    // Null entries are types already claimed by an earlier harvester.
                    if (type != null && type.IsKindOf(typeOfT) && type.IsConstructible())
                    {
                        if (requireEmptyConstructor && !type.HasEmptyConstructor())
                            return;

                        // The callback runs on several threads at once. Each index is written by
                        // one iteration only, so clearing entries in parallel does not conflict.
                        if (executeMethod(type))
                        {
                            // Setting this type to null ensures subsequent methods will skip this type.
                            types[i] = null;
                        }
                    }
                });
        }

        /// <summary>
        /// Hook for plugins to register further types after the built-in harvesters have run.
        /// </summary>
        protected virtual void HarvestCustomTypes()
        { }

        public virtual void OnLoaded()
        { }

        private static readonly IComparer<Type> _typeComparer = new TypeComparer();

        private sealed class TypeComparer : IComparer<Type>
        {
            #region IComparer<Type> Members

            int IComparer<Type>.Compare(Type x, Type y)
            {
                // Most of the time the reference check is `true`
                // so that actual comparisons hardly ever happen.
                if (x == y)
                    return 0;

                // Types from one assembly are ordered by full name, and otherwise by assembly full
                // name. This gives one consistent order for both sorting and binary search.
                if (x.Assembly == y.Assembly)
                    return x.FullName.CompareTo(y.FullName);

                return x.Assembly.FullName.CompareTo(y.Assembly.FullName);
            }

            #endregion
        }
    }
}
