using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Types.Conversion;
using Grasshopper2.UI.Skinning;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Path = Grasshopper2.Data.Path;

namespace Grasshopper2.Interop
{
    /// <summary>
    /// Class Grasshopper1 defines a gateway to the Grasshopper 1.0 plugin.
    /// </summary>
    public class Grasshopper1
    {
        internal const string MigrationAnchor = "MigrationAnchor"; // Custom value marking an object for pivot anchoring.

        #region Migration Properties

        /// <summary>
        /// The Grasshopper 1.0 instance GUID of an object.<br/>
        /// GH1 InstanceId
        /// </summary>
        public const string Grasshopper1InstanceId = nameof(Grasshopper1InstanceId);
        /// <summary>
        /// The Grasshopper 1.0 source GUID of an object.<br/>
        /// GH1 SourceId
        /// </summary>
        public const string Grasshopper1SourceId = nameof(Grasshopper1SourceId);
        /// <summary>
        /// The Grasshopper 1.0 target GUID of an object.<br/>
        /// GH1 TargetId
        /// </summary>
        public const string Grasshopper1TargetId = nameof(Grasshopper1TargetId);

        /// <summary>
        /// If present on an object, it will not be automatically migrated, instead leaving its place for manual migration.<br/>
        /// Do Not Auto Migrate
        /// </summary>
        public const string DoNotAutoMigrate = nameof(DoNotAutoMigrate);
        /// <summary>
        /// If present on an object, it will not have persistent data migrated (but may be included in volatile data flow).<br/>
        /// Do Not Migrate Persistent
        /// </summary>
        public const string DoNotMigratePersistent = nameof(DoNotMigratePersistent);
        /// <summary>
        /// If present on an object, it will not be placed in Grasshopper 1.0's preview pipeline.<br/>
        /// Do Not Migrate Preview
        /// </summary>
        public const string DoNotMigratePreview = nameof(DoNotMigratePreview);
        /// <summary>
        /// If present on an object, it will be assumed to be a Grasshopper 1.0 relay object which must be removed.<br/>
        /// Migration Relay
        /// </summary>
        public const string MigrationRelay = nameof(MigrationRelay);
        /// <summary>
        /// If present on an object, it will be assumed to be a Grasshopper 1.0 relay object which connects this object with a specific source.<br/>
        /// Migration Relay Input
        /// </summary>
        public const string MigrationRelayInput = nameof(MigrationRelayInput);
        /// <summary>
        /// If present on an object, it will be assumed to be a Grasshopper 1.0 relay object which connects this object with a specific target.<br/>
        /// Migration Relay Output
        /// </summary>
        public const string MigrationRelayOutput = nameof(MigrationRelayOutput);
        /// <summary>
        /// Migration Group
        /// </summary>
        public const string MigrationGroup = nameof(MigrationGroup);

        #endregion

        private static Grasshopper1 _instance;

        private readonly dynamic _grasshopper1;

        private Type _componentType;
        private Type _parameterType;
        private Type _docObjectType;

        private Type _messageLevelType;

        /// <summary>
        /// <para>Access the singleton instance of the Grasshopper 1.0 interoperability layer.</para>
        /// <para>Throws an exception if Grasshopper 1.0 is not installed.</para>
        /// </summary>
        public static Grasshopper1 Instance
        {
            // The instance is built on first use and cached only after it succeeds; a failure is
            // logged and rethrown, so the next access tries again.
            get
            {
                var instance = _instance;
                if (instance is null)
                {
                    try
                    {
                        var gh1id = new Guid("B45A29B1-4343-4035-989E-044E8580D9CF");

                        // Loading and finding the plug-in is done through the UI application's
                        // Invoke, so it runs on the UI thread whatever thread asks for the
                        // instance.
                        dynamic gh1interop = global::Eto.Forms.Application.Instance.Invoke<object>(() =>
                        {
                            if (!PlugIn.LoadPlugIn(gh1id))
                                throw new InvalidProgramException("Grasshopper 1 could not be loaded, which probably means it's not installed.");

                            dynamic gh1plugin = PlugIn.Find(gh1id);
                            if (gh1plugin is null)
                                throw new InvalidProgramException("Grasshopper 1 did not pick up the phone when Grasshopper 2 called.");

                            return gh1plugin.GetInteropObject();
                        });

                        if (gh1interop is null)
                            throw new InvalidProgramException("Grasshopper 1 did not provide an interop object when asked.");

                        instance = new Grasshopper1(gh1interop);
                        _instance = instance;
                    }
                    catch (Exception body)
                    {
                        Logger.Add(body);
                        throw;
                    }
                }
                return instance;
            }
        }

        /// <summary>Instantiates a new instance of this class.</summary>
        /// <param name="pluginInstance">Interop instance provided by Grasshopper.</param>
        private Grasshopper1(dynamic pluginInstance)
        {
            // Every member goes through this dynamic object, so a null one is rejected at
            // construction instead of failing on first use.
            _grasshopper1 = pluginInstance ?? throw new ArgumentNullException(nameof(pluginInstance));
        }

        /// <summary>
        /// Gets the version string of Grasshopper 1.0
        /// </summary>
        public string Version => (string)_grasshopper1.GetVersion();

        /// <summary>
        /// Gets the build date of Grasshopper 1.0. This is 'YYYY-MM-DD'
        /// </summary>
        public string BuildDate => (string)_grasshopper1.GetBuildDate();

        /// <summary>
        /// Gets a Type object identifying IGH_ComponentType - which really is IGH_Component.
        /// </summary>
        public Type ComponentType => _componentType ??= _grasshopper1.GetIGH_ComponentType();

        /// <summary>
        /// Gets a Type object identifying IGH_ParameterType - which really is IGH_Param.
        /// </summary>
        public Type ParameterType => _parameterType ??= _grasshopper1.GetIGH_ParameterType();

        /// <summary>
        /// Gets a Type object identifying IGH_DocumentObjectType - which really is IGH_DocumentObject.
        /// </summary>
        public Type DocObjectType => _docObjectType ??= _grasshopper1.GetIGH_DocumentObjectType();

        #region Persistent & Volatile Data

        /// <summary>
        /// Converts the plug-in's path-to-items dictionary into a tree. Null gives null and an
        /// empty dictionary gives an empty tree; an unparseable path or a null item list throws.
        /// </summary>
        private static ITree UpgradeTree(Dictionary<string, object[]> interopTree)
        {
            // 1. null => null
            if (interopTree is null)
                return null;

            // 2. Prepare the tree, and the path list.
            int tCount = interopTree.Count;
            if (tCount == 0)
                return Garden.ITreeEmpty();

            Path[] paths = new Path[tCount];
            ITwig[] twigs = new ITwig[tCount];

            // 3. Upgrade each path.
            int tIndex = -1;
            foreach (var kvp in interopTree)
            {
                // The index is advanced first so paths and twigs written at the same index stay
                // paired.
                tIndex++;

                // 3.1. Parse the path. Fail if it's wrong.
                var result = Path.TryParse(kvp.Key);
                if (!result.Success)
                    throw new Exception($"Invalid path format in interop tree structure: '{kvp.Key}'");

                // 3.2. Grab the value list. Fail if it's null.
                object[] vList = kvp.Value ?? throw new Exception($"Empty value list in interop tree structure: '{kvp.Key}'");

                // 3.3. Upgrade the items.
                int vCount = vList.Length;
                object[] items = new object[vCount];
                for (int vIndex = 0; vIndex < vCount; vIndex++)
                    items[vIndex] = ConversionServer.UpgradeType(vList[vIndex]);

                // 3.4. Write changes.
                paths[tIndex] = result.Value;
                // A twig that cannot be built from the items falls back to an empty twig, keeping
                // the branch and its path.
                twigs[tIndex] = Garden.ITwigFromList(items) ?? Garden.ITwigEmpty();
            }

            // 4. Sort branches.
            Array.Sort(paths, twigs);

            // 5. Return.
            return Garden.ITreeFromITwigs(new Paths(paths), twigs);
        }

        /// <summary>
        /// Inverse of UpgradeTree: each branch becomes a path string key with its items downgraded.
        /// Null gives null and an empty tree gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, object[]> DowngradeTree(ITree tree)
        {
            // 1. null => null
            if (tree is null)
                return null;

            // 2. Prepare the dictionary.
            var dict = new Dictionary<string, object[]>();

            // 3. Downgrade the tree, and then return.
            int pCount = tree.PathCount;
            if (pCount == 0)
                return dict;

            for (int bIndex = 0; bIndex < pCount; bIndex++)
            {
                string path = tree.Paths[bIndex].ToString();
                ITwig twig = tree.Twigs[bIndex];

                int lCount = twig.LeafCount;
                object[] items = new object[lCount];
                for (int lIndex = 0; lIndex < lCount; lIndex++)
                {
                    // Null leaves are left as null entries, so item positions inside a branch are
                    // kept.
                    if (!twig.NullAt(lIndex))
                        items[lIndex] = ConversionServer.DowngradeType(twig.ItemAt(lIndex));
                }

                // Add throws if two branches print the same path string.
                dict.Add(path, items);
            }

            // 4. Return gently.
            return dict;
        }

        public ITree ParameterPersistentData(IGH_Param parameter)
            => UpgradeTree(_grasshopper1.ParameterPersistentData(parameter.UnderlyingObject));

        public ITree ParameterVolatileData(IGH_Param parameter)
            => UpgradeTree(_grasshopper1.ParameterVolatileData(parameter.UnderlyingObject));

        /// <summary>
        /// Gets logical pairs of source/destination object paths from an interop document.
        /// </summary>
        /// <param name="document">Document to query.</param>
        /// <returns>Correctly ordered pairs of source/destination object paths in the original Grasshopper 1.0 document.</returns>
        public WireEnds[] HarvestWires(IGH_Document document)
            => (((Guid, Guid)[])_grasshopper1.HarvestWires(document.Underlying))
            .Convert(w => new WireEnds(w.Item1, w.Item2));

        #endregion

        #region Data File

        /// <summary>
        /// <para>Reads a Grasshopper 1.0 data file.</para>
        /// <para>Use when migrating a Grasshopper 2.0 file which contains data from another domain.</para>
        /// </summary>
        /// <param name="file">File path.</param>
        /// <param name="names">Retrieved names.</param>
        /// <param name="trees">Retrieved objects.</param>
        /// <returns>Success flag.</returns>
        public bool ReadDataFile(string file, out string[] names, out ITree[] trees)
            => ReadDataFile(File.ReadAllBytes(file), out names, out trees);
        /// <summary>
        /// <para>Reads a Grasshopper 1.0 data file.</para>
        /// <para>Use when migrating a Grasshopper 2.0 file which contains data from another domain.</para>
        /// </summary>
        /// <param name="file">File bytes.</param>
        /// <param name="names">Retrieved names.</param>
        /// <param name="trees">Retrieved objects.</param>
        /// <returns>Success flag.</returns>
        public bool ReadDataFile(byte[] file, out string[] names, out ITree[] trees)
        {
            // On failure both outputs are reset to null and the plug-in's error text is logged; on
            // success each returned dictionary is upgraded in the same order as the names.
            if (!_grasshopper1.ReadDataFile(file, out names, out Dictionary<string, object[]>[] trees0, out string error))
            {
                Logger.Add(Level.Error, error);
                names = null;
                trees = null;
                return false;
            }

            trees = trees0.Convert(d => UpgradeTree(d));
            return true;
        }
        /// <summary>
        /// <para>Writes a Grasshopper 1.0 data file.</para>
        /// <para>Use when back-migrating a Grasshopper 2.0 file which contains data from this domain.</para>
        /// </summary>
        /// <param name="origin">The origin to include in the settings.</param>
        /// <param name="file">File path.</param>
        /// <param name="names">Names to store.</param>
        /// <param name="trees">Objects to store.</param>
        /// <returns>Success flag.</returns>
        /// <exception cref="Exception">Data file encoding error.</exception>
        public bool WriteDataFile(Guid origin, string file, string[] names, ITree[] trees)
        {
            byte[] b = WriteDataFile(origin, names, trees);
            // The byte overload returns null on failure, which this overload turns into an
            // exception, so a true result always means the file was written.
            if (b.IsNullOrEmpty()) 
                throw new ArgumentException("Grasshopper 1.0 compliant data file could not be created.");

            File.WriteAllBytes(file, b);
            return true;
        }
        /// <summary>
        /// <para>Writes a Grasshopper 1.0 data file.</para>
        /// <para>Use when back-migrating a Grasshopper 2.0 file which contains data from this domain.</para>
        /// </summary>
        /// <param name="origin">The origin to include in the settings.</param>
        /// <param name="names">Names to store.</param>
        /// <param name="trees">Objects to store.</param>
        /// <returns>Success flag.</returns>
        /// <exception cref="ArgumentException">Names and trees are incongruent.</exception>
        /// <exception cref="Exception">Data file encoding error.</exception>
        public byte[] WriteDataFile(Guid origin, string[] names, ITree[] trees)
        {
            // Names and trees are paired by index, so a length mismatch throws before anything is
            // sent to the plug-in.
            if (names.Length != trees.Length)
                throw new ArgumentException("Names and trees arrays must be equally long.");

            var trees0 = trees.Convert(t => DowngradeTree(t));

            if (!_grasshopper1.WriteDataFile(origin, names, trees0, out byte[] bytes, out string error))
            {
                Logger.Add(Level.Error, error);
                return null;
            }
            // An empty byte array is treated as a failure just like an explicit error from the
            // plug-in.
            if (bytes.IsNullOrEmpty())
            {
                Logger.Add(Level.Error, "Grasshopper 1.0 returned an empty data file.");
                return null;
            }

            return bytes;
        }

        #endregion

        #region GH1 Objects

        /// <summary>
        /// <para>Creates a Grasshopper 1.0 document in memory from a given file path.</para>
        /// <para>Note that the extension is assumed to already have been validated.</para>
        /// </summary>
        /// <param name="filePath">Path to file.</param>
        /// <returns>GH1 document.</returns>
        public IGH_Document CreateDocument(string filePath)
        {
            var doc = _grasshopper1.CreateDocumentFromFile(filePath);
            return doc is null
                ? null
                : new IGH_Document(doc);
        }
        /// <summary>
        /// <para>Creates a Grasshopper 1.0 document in memory from a given XML string.</para>
        /// </summary>
        /// <param name="xml">Document XML.</param>
        /// <returns>GH1 document.</returns>
        public IGH_Document CreateDocumentFromXml(string xml)
        {
            // Blank XML returns null without touching the plug-in assemblies.
            if (string.IsNullOrWhiteSpace(xml))
                return null;

            try
            {
                // The GH_IO archive type is located among the assemblies referenced by the Grasshopper 1.0 kernel.
                Assembly docassembly = DocObjectType.Assembly;
                // The document and archive types are looked up by name through reflection; if
                // either cannot be found the method gives null instead of throwing.
                Type docgh1type = docassembly.GetType("Grasshopper.Kernel.GH_Document");
                if (docgh1type is null)
                    return null;

                Type archiveGh1type = null;
                foreach (var a in docassembly.GetReferencedAssemblies())
                {
                    if (a.Name == "GH_IO")
                    {
                        archiveGh1type = Assembly.Load(a).GetType("GH_IO.Serialization.GH_Archive");
                        break;
                    }
                }
                if (archiveGh1type is null)
                    return null;

                dynamic archive = Activator.CreateInstance(archiveGh1type);
                if (!archive.Deserialize_Xml(xml))
                    return null;

                dynamic doc = Activator.CreateInstance(docgh1type);

                // The XML is first read as a clipboard chunk and, if that fails, as a full
                // definition, so both pasted fragments and whole files are accepted.
                if (!archive.ExtractObject(doc, "Clipboard") && !archive.ExtractObject(doc, "Definition"))
                    return null;

                return new IGH_Document(doc);
            }
            catch (Exception error)
            {
                Logger.Add(error, nameof(Grasshopper1) + "." + nameof(CreateDocumentFromXml) + "(string)");
                return null;
            }
        }

        /// <summary>
        /// <para>Creates a Grasshopper 1.0 object in memory from a given component globally unique identifier.</para>
        /// <para>This respects hidden, non-mixed AGH objects, as well as obsolescence.</para>
        /// </summary>
        /// <param name="grasshopper1ComponentId">Grasshopper 1.0 component id.</param>
        /// <returns>Wrapped IGH_DocumentObject if successful, null on failure.</returns>
        public IGH_DocumentObject CreateObject(Guid grasshopper1ComponentId)
        {
            try
            {
                var docobj = _grasshopper1.CreateObjectFromId(grasshopper1ComponentId);
                return docobj is null ? null : CreateWrapper(docobj);
            }
            catch (Exception error)
            {
                Logger.Add(error, nameof(Grasshopper1) + "." + nameof(CreateObject) + "(Guid)");
                return null;
            }
        }
        /// <summary>
        /// <para>Creates a Grasshopper 1.0 object in memory from a given XML string.</para>
        /// <para>This respects hidden, non-mixed AGH objects, obsolescence, and all instance data, theoretically reconstructing any object.</para>
        /// </summary>
        /// <param name="grasshopper1ObjectXml">Grasshopper 1.0 object XML.</param>
        /// <returns>Wrapped IGH_DocumentObject if successful, null on failure.</returns>
        public IGH_DocumentObject CreateObject(string grasshopper1ObjectXml)
        {
            try
            {
                var docobj = _grasshopper1.XmlToObject(grasshopper1ObjectXml);
                return docobj is null ? null : CreateWrapper(docobj);
            }
            catch (Exception error)
            {
                Logger.Add(error, nameof(Grasshopper1) + "." + nameof(CreateObject) + "(string)");
                return null;
            }
        }

        /// <summary>
        /// Wraps a Grasshopper 1.0 document object in an appropriate IGH_DocumentObject-derived wrapper object.
        /// </summary>
        /// <param name="grasshopper1DocObject">Grasshopper 1.0 IGH_DocumentObject.</param>
        /// <returns>Wrapped IGH_DocumentObject if successful, null if object is not wrapped.</returns>
        public IGH_DocumentObject CreateWrapper(object grasshopper1DocObject)
        {
            // Checks run from the most specific type to the least, so a component is never wrapped
            // as a plain parameter or document object; anything else gives null.
            if (ComponentType.IsAssignableFrom(grasshopper1DocObject.GetType()))
            {
                return new IGH_Component(grasshopper1DocObject);
            }
            else if (ParameterType.IsAssignableFrom(grasshopper1DocObject.GetType()))
            {
                return new IGH_Param(grasshopper1DocObject);
            }
            else if (DocObjectType.IsAssignableFrom(grasshopper1DocObject.GetType()))
            {
                return new IGH_DocumentObject(grasshopper1DocObject);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>Returns an XML string of the argument object according to the Grasshopper 1 archive format.</para>
        /// </summary>
        /// <param name="docObject">Grasshopper 1.0 object.</param>
        /// <returns>XML string, null on platform failure.</returns>
        public string CreateXml(IGH_DocumentObject docObject)
        {
            try
            {
                return (string)_grasshopper1.ComponentToXml(docObject.UnderlyingObject);
            }
            catch (Exception error)
            {
                Logger.Add(error, nameof(Grasshopper1) + "." + nameof(CreateXml) + "(IGH_DocumentObject)");
                return null;
            }
        }

        /// <summary>
        /// <para>Creates a new object in the Grasshopper 1.0 plugin from a given component ID,
        /// converts it to Grasshopper 2.0 and places it in the newly created object.</para>
        /// </summary>
        /// <param name="grasshopper1ComponentId">Grasshopper 1.0 component id.</param>
        /// <returns>Created object(s) - use this for further changes. Will return array of length 0 on failure.</returns>
        public IDocumentObject[] CreateAndMigrate(Guid grasshopper1ComponentId, PointF centre)
        {
            // CreateObject gives null on failure; Migrate is then called on that result, and a
            // null or empty migration gives an empty array, never null.
            var created = CreateObject(grasshopper1ComponentId).Migrate();
            if (created.IsNullOrEmpty())
                return [];

            MoveObjects(created, centre);

            return created;
        }
        /// <summary>
        /// <para>Creates a new object in the Grasshopper 1.0 plugin from a given XML string,
        /// converts it to Grasshopper 2.0 and places it in the newly created object.</para>
        /// </summary>
        /// <param name="grasshopper1Xml">Grasshopper 1.0 object.</param>
        /// <returns>Created object(s) - use this for further changes. Will return array of length 0 on failure.</returns>
        public IDocumentObject[] CreateAndMigrate(string grasshopper1Xml, PointF centre)
        {
            var created = CreateObject(grasshopper1Xml).Migrate();
            if (created.IsNullOrEmpty())
                return [];

            MoveObjects(created, centre);

            return created;
        }

        // Centre of the first object marked as migration anchor (the mark is removed),
        // else null to signal "use the centre of mass".
        private static PointF? AnchorCentre(IDocumentObject[] objects)
        {
            foreach (var IDocumentObject in objects)
            {
                if (!IDocumentObject.CustomValues.IsDefined(MigrationAnchor))
                    continue;

                IDocumentObject.CustomValues.Delete(MigrationAnchor);
                var attrs = IDocumentObject.Attributes;
                // Layout runs before reading the bounds so the centre reflects the current shape.
                attrs.Layout(Shape.Default);

                return attrs.Bounds.Center;
            }

            return null;
        }

        /// <summary>
        /// Averages the bounds centres. An exception during layout stops the loop and averages only
        /// the objects counted so far; for example centres (0,0) and (10,4) give (5,2).
        /// </summary>
        internal static PointF CentreOfMass(IDocumentObject[] objects)
        {
            int count = 0;
            var com = PointF.Empty;

            try
            {
                foreach (var IDocumentObject in objects)
                {
                    var attrs = IDocumentObject.Attributes;
                    attrs.Layout(Shape.Default);

                    com.X += attrs.Bounds.MiddleX;
                    com.Y += attrs.Bounds.MiddleY;
                    count++;
                }
            }
            catch
            { }

            com.X /= count;
            com.Y /= count;
            return com;
        }

        // Move an object so its outlet sits on a target point.
        // An object with no outlet uses the middle of its right edge instead.
        internal static void AnchorOutlet(IDocumentObject obj, PointF target)
        {
            var attrs = obj.Attributes;
            // Layout errors are ignored and whatever bounds the attributes already hold are used.
            try { attrs.Layout(Shape.Default); } catch { }

            var outlet = new PointF(attrs.Bounds.Right, attrs.Bounds.MiddleY);
            // A parameter with an outlet uses that outlet; otherwise the middle of the right edge
            // stands in for it.
            if (attrs is IParameterAttributes parameter && parameter.HasOutlet)
                outlet = parameter.Outlet;

            // Moving the pivot by target minus outlet puts the outlet exactly on the target; for
            // example outlet (100,50) and target (120,40) move the pivot by (20,-10).
            attrs.Pivot = attrs.Pivot.Move(target.X - outlet.X, target.Y - outlet.Y);
        }

        // Place a user input so its outlet sits on the given outlet point: its hosting width is
        // narrowed by how far it overshoots the bounds width (never below its minimum), and it is
        // never placed left of the bounds.
        internal static void PlaceUserInput(IDocumentObject obj, RectangleF bounds, PointF outlet)
        {
            var attrs = obj.Attributes;
            try
            {
                attrs.Layout(Shape.Default);
                // Only attributes that are both resizable and user-input get narrowed; the rest
                // are only positioned.
                if (attrs is IResizableAttributes resizable && attrs is IUserInputAttributes user)
                {
                    var size = resizable.Size;
                    float width = NarrowedHostingWidth(size.Width, user.MinimumHostingWidth, attrs.Bounds.Width, bounds.Width);
                    if (width != size.Width)
                    {
                        resizable.Size = new SizeF(width, size.Height);
                        // Layout is redone after resizing so the bounds and outlet read below
                        // match the new width.
                        attrs.Layout(Shape.Default);
                    }
                }
            }
            catch { }

            var actual = new PointF(attrs.Bounds.Right, attrs.Bounds.MiddleY);
            if (attrs is IParameterAttributes parameter && parameter.HasOutlet)
                actual = parameter.Outlet;

            // The outlet offset from the left edge is measured after resizing, so the left bound
            // is kept with the final width.
            float x = OutletTargetX(bounds.Left, outlet.X, actual.X - attrs.Bounds.Left);
            AnchorOutlet(obj, new PointF(x, outlet.Y));
        }

        // The user input's hosting width, narrowed by how far its width exceeds the target width,
        // but never below the user input's minimum hosting width.
        internal static float NarrowedHostingWidth(float hostingWidth, float minimumHostingWidth, float width, float targetWidth)
        {
            // No overshoot, or a NaN difference, leaves the width as it is. Example: hosting 200,
            // width 300, target 250, minimum 120 gives overshoot 50 and width 150; an overshoot of
            // 150 gives 50, raised to the minimum 120.
            float overshoot = width - targetWidth;
            if (!(overshoot > 0))
                return hostingWidth;

            return Math.Max(minimumHostingWidth, Math.Min(hostingWidth, hostingWidth - overshoot));
        }

        // The outlet's target X, but no less than the X at which the object's left edge
        // meets the given left bound.
        internal static float OutletTargetX(float left, float outletX, float outletOffset)
            => Math.Max(outletX, left + outletOffset);

        /// <summary>
        /// Every object is shifted by the same offset, so their relative layout is kept and only
        /// the reference point lands on the target.
        /// </summary>
        internal static void MoveObjects(IDocumentObject[] objects, PointF target)
        {
            // An object marked as migration anchor is centred on the target.
            // Otherwise we use the objects' centre of mass.
            var anchor = AnchorCentre(objects);
            var centroid = anchor ?? CentreOfMass(objects);

            float dX = target.X - centroid.X;
            float dY = target.Y - centroid.Y;

            foreach (var IDocumentObject in objects)
            {
                var attrs = IDocumentObject.Attributes;
                attrs.Pivot = attrs.Pivot.Move(dX, dY);
            }
        }

        #endregion

        #region External Solvers

        /// <summary>
        /// Iterate a Grasshopper 1.0 component through its archive XML. Use this method to invoke an external solver.<br/>
        /// INTERNAL METHOD - NOT FOR END USERS.
        /// </summary>
        /// <param name="xml">Grasshopper 1.0 archive XML.</param>
        /// <param name="inputs">Relevant input data.</param>
        /// <param name="outputs">Output data</param>
        internal void IterateComponent(string xml, ITree[] inputs, out ITree[] outputs)
        {
            // Migrate the input data trees to GH1 interop type
            var ghInputs = inputs.Convert(t => DowngradeTree(t ?? Garden.ITreeEmpty()));

            // Release into the wild
            Dictionary<string, object[]>[] ghOutputs = _grasshopper1.IterateComponent(xml, ghInputs) ?? throw new MessageException("Iteration Failure", $"{nameof(IterateComponent)}() yielded no results.");

            // Migrate the output data trees to GH2 type
            outputs = ghOutputs.Convert(ot => UpgradeTree(ot));
        }

        /// <summary>
        /// Iterate a single Grasshopper 1.0 parameter. This is used when migrating a parameter to a GhSolver-based component.<br/>
        /// INTERNAL METHOD - NOT FOR END USERS.
        /// </summary>
        /// <param name="grasshopper1Id">Id of Grasshopper 1.0 parameter.</param>
        /// <param name="state">Persistent state.</param>
        /// <param name="input">Volatile input data.</param>
        /// <param name="messages">Runtime message harvest.</param>
        /// <returns>Parameter volatile data result.</returns>
        internal ITree IterateParameter(Guid grasshopper1Id, string state, ITree input, out Message[] messages)
        {
            // Get instance
            dynamic param = _grasshopper1.CreateObjectFromId(grasshopper1Id) ?? throw new MessageException("Iteration Failure", $"Grasshopper 1 has no object with id {grasshopper1Id}.");

            // Set up state
            param.CreateAttributes();
            if (!string.IsNullOrWhiteSpace(state))
                param.LoadState(state);

            // Clean up data
            param.ClearData();

            // Set input data
            param.AddVolatileDataTree(_grasshopper1.DowngradeTree(DowngradeTree((input ?? Garden.ITreeEmpty()))));

            // Post-process data
            param.PostProcessData();

            // Fetch runtime messages
            messages = HarvestRuntimeMessages(param);

            // Extract output data
            ITree volatileData = ParameterVolatileData(new IGH_Param(param));
            // A null result from the upgrade becomes an empty tree, so callers always get a tree.
            return volatileData ?? Garden.ITreeEmpty();
        }

        /// <summary>
        /// Resolved once from the assembly holding the document object type; stays null if that
        /// enum cannot be found, in which case no messages are harvested.
        /// </summary>
        private Type MessageLevelType => _messageLevelType ??= DocObjectType?.Assembly.GetType("Grasshopper.Kernel.GH_RuntimeMessageLevel");

        /// <summary>
        /// Never throws: a missing level type or any failure while reading messages is logged and
        /// gives an empty array.
        /// </summary>
        private Message[] HarvestRuntimeMessages(dynamic activeObject)
        {
            try
            {
                Type levelType = MessageLevelType;
                if (levelType is null)
                    return [];

                var messages = new List<Message>();
                // Level values 10 and 20 are handed to the Grasshopper 1.0 message level enum;
                // messages at 10 are reported as warnings and those at 20 as errors, warnings
                // first.
                AddRuntimeMessages(activeObject, Enum.ToObject(levelType, 10), error: false, messages: messages);
                AddRuntimeMessages(activeObject, Enum.ToObject(levelType, 20), error: true, messages: messages);
                return [.. messages];
            }
            catch (Exception error)
            {
                Logger.Add(error, nameof(Grasshopper1) + "." + nameof(HarvestRuntimeMessages) + "()");
                return [];
            }
        }

        private static void AddRuntimeMessages(dynamic activeObject, object level, bool error, List<Message> messages)
        {
            IList<string> list = activeObject.RuntimeMessages(level);
            if (list is null)
                return;

            foreach (var str in list)
            {
                // Blank or whitespace-only messages are dropped so they do not show up as empty
                // warnings or errors.
                if (!string.IsNullOrWhiteSpace(str))
                {
                    messages.Add(error
                        ? Message.Error("Grasshopper 1 Error", str)
                        : Message.Warning("Grasshopper 1 Warning", str));
                }
            }
        }

        #endregion

        #region Thumbnail

        private static readonly object _archiveLock = new();

        private static Type _gh_archive = null; // GH_IO.Serialization.GH_Archive

        /// <summary>
        /// Reads the preview image stored in a Grasshopper 1.0 file without loading the plug-in
        /// itself, by finding the archive type on disk. Any failure, including a missing assembly,
        /// an unreadable file or a missing chunk, returns null instead of throwing.
        /// </summary>
        public static Bitmap HarvestThumbnail(string path)
        {
            try
            {
                Type archive = _gh_archive;
                if (archive is null)
                {
                    lock (_archiveLock)
                    {
                        if (archive is null)
                        {
                            // Only search paths whose text contains "Grasshopper" are scanned, and
                            // only a file named exactly "GH_IO.dll" (ordinal, case-sensitive) is
                            // loaded from them.
                            foreach (var searchPath in HostUtils.GetAssemblySearchPaths())
                            {
                                if (!searchPath.Contains("Grasshopper"))
                                    continue;

                                foreach (var file in Directory.EnumerateFiles(searchPath))
                                {
                                    if (string.Equals(System.IO.Path.GetFileName(file), "GH_IO.dll", StringComparison.Ordinal))
                                    {
                                        var assembly = Assembly.LoadFrom(file);

                                        foreach (var type in assembly.ExportedTypes)
                                        {
                                            if (!string.Equals(type.Name, "GH_Archive", StringComparison.Ordinal))
                                                continue;

                                            archive = type;
                                            break;
                                        }
                                    }

                                    // The search stops at the first assembly that exports a type
                                    // named GH_Archive; that type is cached in the static field so
                                    // later calls skip the directory scan.
                                    if (archive != null)
                                    {
                                        _gh_archive = archive;
                                        break;
                                    }
                                }
                            }
                        }   
                    }
                }

                if (archive is null)
                    return null;

                dynamic dynamicArchive = Activator.CreateInstance(archive);
                if (dynamicArchive is null)
                    return null;

                if (!dynamicArchive.ReadFromFile(path))
                    return null;

                // The thumbnail lives in a chunk named "Thumbnail" under the archive root; a file
                // without that chunk yields null rather than an exception.
                dynamic root = dynamicArchive.GetRootNode.FindChunk("Thumbnail");
                if (root is null)
                    return null;

                System.Drawing.Bitmap bitmap = root.GetDrawingBitmap("Thumbnail");
                if (bitmap is null)
                    return null;

                // The converted Eto bitmap is returned and the System.Drawing source is disposed
                // straight after; the caller owns only the returned Eto bitmap.
                Bitmap etoBitmap = bitmap.ToEto();
                bitmap.Dispose();
                return etoBitmap;
            }
            catch
            {
                return null;
            }
        }
        #endregion // Thumbnail
    }
}
