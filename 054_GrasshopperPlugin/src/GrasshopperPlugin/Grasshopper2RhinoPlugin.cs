/*
 * Hooks Grasshopper 2 into Rhino as a plug-in. The constructor records the singleton and installs
 * a one-time assembly resolver. OnLoad then applies the stored log settings and runs three
 * validation and registration steps in order. Only when all three pass does it mark the plug-in
 * valid and start resource, plugin-scoping and expression setup. A closing handler flushes
 * autosaves and temporary plugins before Rhino exits, and OnShutdown stops the message pump
 * monitor. Settings are read and written through the static Instance, so every settings-backed
 * static property depends on the constructor having run first.
 */
using Grasshopper2;
using Grasshopper2.Bake;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Testing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.UI.Typography;
using GrasshopperIO;
using GrasshopperPlugin.IconTools;
using GrasshopperPlugin.MessagePump;
using GrasshopperPlugin.Wizard;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;
using System;
using System.Linq;
using System.Reflection;

namespace GrasshopperPlugin
{
    public class Grasshopper2RhinoPlugIn : PlugIn
    {
        #region Properties

        /// <summary>
        /// Persisted in the plug-in settings under its own key, with true as the default when
        /// nothing is stored; the setter saves the settings at once instead of waiting for
        /// shutdown.
        /// </summary>
        public static bool AutoDeleteOldLogs
        {
            get
            {
                return Instance.Settings.GetBool("AutoDeleteOldLogs", true);
            }
            set
            {
                Instance.Settings.SetBool("AutoDeleteOldLogs", value);
                Instance.SaveSettings();
            }
        }

        /// <summary>
        /// Stored as an integer and cast back to Density, with 255 used when no value is stored;
        /// OnLoad copies it into Logger.Density before any later step logs.
        /// </summary>
        public static Density LogDensity
        {
            get
            {
                return (Density)Instance.Settings.GetInteger("LogDensity", 255);
            }
            set
            {
                Instance.Settings.SetInteger("LogDensity", (int)value);
                Instance.SaveSettings();
            }
        }

        /// <summary>
        /// Stays false until OnLoad passes all three checks; any failed check sets it false before
        /// the load error is returned.
        /// </summary>
        public static bool IsValid { get; private set; }

        /// <summary>
        /// Assigned in the constructor; the settings-backed properties dereference it, so reading
        /// them before construction throws a NullReferenceException.
        /// </summary>
        public static Grasshopper2RhinoPlugIn Instance { get; private set; }

        #endregion

        #region Construction

        public Grasshopper2RhinoPlugIn()
        {
            Instance = this;

            RegisterAssemblyResolver();
            Instances.InstantiateBannerImage = Banner.LoadBannerImage;
        }

        #endregion

        #region One-time assembly resolver

        /// <summary>
        /// Static so that a second construction of the plug-in does not subscribe
        /// ResolveCoreAssemblies to AssemblyResolve twice.
        /// </summary>
        private static bool _assemblyResolverRegistered;

        private static void RegisterAssemblyResolver()
        {
            if (_assemblyResolverRegistered)
            {
                return;
            }

            _assemblyResolverRegistered = true;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveCoreAssemblies;
        }

        /// <summary>
        /// Cuts the requested name at its first comma so only the simple name is compared; for
        /// example "Grasshopper2, Version=..., Culture=neutral" becomes "Grasshopper2". A comma at
        /// index 0 or no comma leaves the name whole. Matching ignores case, and the already loaded
        /// assembly is returned whatever version was requested; returning null lets the runtime
        /// keep looking or fail the load.
        /// </summary>
        private static Assembly ResolveCoreAssemblies(object sender, ResolveEventArgs e)
        {
            string name = e.Name;
            int i = name.IndexOf(',');
            if (i > 0)
            {
                name = name.Substring(0, i);
            }

            if (name.Equals("Grasshopper2", StringComparison.OrdinalIgnoreCase))
            {
                return Answer(typeof(PluginServer).Assembly, e.Name);
            }

            if (name.Equals("GrasshopperIO", StringComparison.OrdinalIgnoreCase))
            {
                return Answer(typeof(IReader).Assembly, e.Name);
            }

            return null;
        }

        /// <summary>
        /// Logs which loaded assembly answered which request, then passes that assembly back
        /// unchanged.
        /// </summary>
        private static Assembly Answer(Assembly assembly, string request)
        {
            Logger.Add(Level.Info, $"The assembly request for '{request}' was answered with the loaded '{assembly.FullName}'.");
            return assembly;
        }

        #endregion

        #region PlugIn overrides

        /// <summary>
        /// Subscribed only at the end of a successful OnLoad. The null-conditional skips autosave
        /// flushing when no editor instance exists.
        /// </summary>
        private static void RhinoClosingHandler(object sender, EventArgs e)
        {
            Editor.Instance?.Documents.FlushModifiedAutoSavesForShutdown();
            FleetingPlugins.FlushOnShutdown();
            Logger.Add(Level.Info, $"Rhino {RhinoApp.Version} is closing shop.");
        }

        /// <summary>
        /// The log density is applied first so that messages from later steps use it. Validation,
        /// type registration and panel registration run in that order. The first failure returns
        /// ErrorShowDialog with its own message and skips everything after it, including the
        /// Closing subscription.
        /// </summary>
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            Logger.Density = LogDensity;
            if (AutoDeleteOldLogs)
            {
                Logger.DeleteOldLogFiles();
            }

            if (!ValidateCoreAssembly())
            {
                IsValid = false;

                errorMessage = "Grasshopper assembly not loaded correctly.";
                return LoadReturnCode.ErrorShowDialog;
            }

            if (!RegisterCoreTypes())
            {
                IsValid = false;

                errorMessage = "Grasshopper core plugin failed to load.";
                return LoadReturnCode.ErrorShowDialog;
            }

            if (!RegisterPanels())
            {
                IsValid = false;

                errorMessage = "Grasshopper UI panels failed to load.";
                return LoadReturnCode.ErrorShowDialog;
            }

            IsValid = true;

            // Runs only after IsValid is set; the ledger is reconciled before standard, Yak and
            // custom plugins are scoped, in that order.
            Folders.EnsureDefaultResources();

            FleetingPlugins.ReconcileLedger();
            PluginServer.ScopeStandardPlugins();
            PluginServer.ScopeYakPlugins();
            PluginServer.ScopeCustomPlugins();

            Instances.LoadExpressionFramework();
            MetaData.ValidationRequired += StandardNames.MetaDataValidationHandler;

            RhinoApp.Closing += RhinoClosingHandler;

            Logger.Add(Level.Info, "GH2 has been loaded from the location " + typeof(Grasshopper2RhinoPlugIn).Assembly.Location.ToString());
            return LoadReturnCode.Success;
        }

        protected override void OnShutdown()
        {
            MessagePumpMonitor.Stop();

            Logger.Add(Level.Info, "Grasshopper " + Version + " shutdown completed.");
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Looks up a public static DrawAnchoredText overload by its exact six parameter types and
        /// requires it to return RectangleF. A missing overload, a different return type, or any
        /// exception while resolving these types all print warnings to the command line and yield
        /// false.
        /// </summary>
        private static bool ValidateCoreAssembly()
        {
            try
            {
                // There is a little bit of checking that the core assembly is the expected one.
                var type = typeof(GraphicsExtensionMethods);
                string methodName = nameof(GraphicsExtensionMethods.DrawAnchoredText);
                var args = new Type[]
                {
                    typeof(Eto.Drawing.Graphics),
                    typeof(Eto.Drawing.Font),
                    typeof(Eto.Drawing.Color),
                    typeof(string),
                    typeof(TextAnchor),
                    typeof(Eto.Drawing.PointF)
                };
                var flags = BindingFlags.Static | BindingFlags.Public;

                var method = type.GetMethod(methodName, flags, null, args, null);

                if ((method != null) && (method.ReturnType == typeof(Eto.Drawing.RectangleF)))
                {
                    return true;
                }

                RhinoApp.WriteLine("⚠️ An error occurred during plugin initialisation in the core assembly validation phase.");
                RhinoApp.WriteLine("⚠️ Grasshopper 2.0 will disable itself to avoid crashes and unwanted side effects.");

                return false;
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("⚠️ An error occurred during plugin initialisation in the core assembly validation phase.");
                RhinoApp.WriteLine("⚠️ " + e.Message);
                RhinoApp.WriteLine("⚠️ ");
                RhinoApp.WriteLine("⚠️ ");
                RhinoApp.WriteLine("⚠️ Grasshopper 2.0 will disable itself to avoid crashes and unwanted side effects.");
                return false;
            }
        }

        private static bool RegisterCoreTypes()
        {
            try
            {
                // Any exception from IO-id type registration is reported and turned into false, so
                // OnLoad can stop with a dialog instead of the exception propagating.
                GrasshopperCorePlugin.RegisterAllIoIdTypes();
                return true;
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("⚠️ Exception while loading types from the Grasshopper 2.0 core plugin.");
                RhinoApp.WriteLine("⚠️ " + e.Message);
                RhinoApp.WriteLine("⚠️ ");
                RhinoApp.WriteLine("⚠️ ");
                RhinoApp.WriteLine("⚠️ Grasshopper 2.0 will disable itself to avoid crashes and unwanted side effects.");
                return false;
            }
        }

        private static bool RegisterPanels()
        {
            try
            {
                // Registers the icon properties panel once per document, with the Instance set in
                // the constructor as its owner.
                Rhino.UI.Panels.RegisterPanel(Instance, typeof(ObjectIconPropertiesPanel), "GH2 Icon", StandardIcons.Grasshopper2IconModel, PanelType.PerDoc);
                return true;
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("⚠️ Exception while loading docking panels for Grasshopper 2.0.");
                RhinoApp.WriteLine("⚠️ " + e.Message);
                RhinoApp.WriteLine("⚠️ ");
                RhinoApp.WriteLine("⚠️ ");
                RhinoApp.WriteLine("⚠️ Grasshopper 2.0 will disable itself to avoid crashes and unwanted side effects.");
                return false;
            }
        }

        #endregion Helpers
    }
}
