/*
 * Starts the scripting platform in stages that build on one another. StartPlatform reads plugin
 * settings, registers storage sites and package environments, creates the platform, registers its
 * resolver and project server, and can start a script server. StartScripting then registers the
 * languages, and StartScriptEditing also sets up an editor theme when Eto is running. The
 * StartScriptingLanguages methods run these stages and then wait until a given language has
 * finished starting, reporting progress to the console, a supplied responder, or the progress bar.
 * Static flags let repeated calls skip stages that are already done, and closing handlers stop the
 * server and shut down Python 3.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Remote;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using RhinoCodePlatform.PriviZa.Projects;
using RhinoCodePlatform.PriviZa.Environs;
using RhinoCodePlatform.PriviZa.Languages;
using RhinoCodePlatform.PriviZa.Languages.CSharp;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Languages.Python2;
using RhinoCodePlatform.PriviZa.Languages.Python3;
using RhinoCodePlatform.Themes;

using Python3 = RhinoCodePlatform.PriviZa.Languages.Python3.TelteRaPython;
using RhinoCodePlatform.PriviZa.Storages;

namespace RhinoCodePlatform.PriviZa
{
    public static class Registrar
    {
        /// <summary>
        /// Key names read from the persistent settings of the rhinocode plugin identified by
        /// s_rhinocodepluginId.
        /// </summary>
        const string RHINOCODEPLUGIN_OPTION_ROOTPATH = "RootPath";
        const string RHINOCODEPLUGIN_OPTION_CAPTURE_PYTHON3_SERVER_LOGS = "CapturePython3ServerLogs";

        /// <summary>
        /// When set, themes are loaded from the user's themes folder instead of from the assembly.
        /// </summary>
        static bool _designMode;
        static bool _startedPlatform;
        static bool _registeredStorageSites;
        static bool _registeredPackageEnvirons;
        static bool _registeredLanguages;
        static bool _startedServer;
        /// <summary>
        /// Holds the PriviZaServer once it has started, so the closing handler can stop it.
        /// </summary>
        static object s_pipeServer;


        /// <summary>
        /// Only an active PriviZaTheme is refreshed at once; other themes pick up the mode the next
        /// time GetThemeSource is called.
        /// </summary>
        public static void ToggleDesignMode()
        {
            _designMode = !_designMode;
            if (RhinoCodeEditor.UI.ThemeRegistry.Service.CurrentTheme is Themes.PriviZaTheme theme)
                theme.Source = GetThemeSource();
        }


        /// <summary>
        /// True only after the platform was created and the languages were registered.
        /// </summary>
        public static bool IsScriptingStarted()
        {
            return _startedPlatform && _registeredLanguages;
        }
        /// <summary>
        /// Also requires that no registered language matching spec is still awaiting start-up.
        /// </summary>
        public static bool IsScriptingLanguageStarted(LanguageSpec spec)
        {
            return IsScriptingStarted() && !RhinoCode.Languages
                      .QueryRegistered()
                      .QueryAwaiting(spec)
                      .Any();
        }

        // registration for rhinocode into O.S/priviza

        public static void StartPlatform(bool startServer = true)
        {
            if (_startedPlatform)
                return;

            // Settings come first, so a custom root directory is in place before anything below is
            // registered.
            PrepareFromSettings();

            PrepareStorageSites();
            PreparePackageEnvirons();

            // If Create fails, nothing below runs and _startedPlatform stays false, so a later
            // call tries again; storage sites and package environments are skipped on that retry
            // because of their own flags.
            if (PriviZaPlatform.Create())
            {
                RhinoCode.Languages.RegisterResolver(new PriviZaLanguageResolver());
                RhinoCode.Platforms.Register(PriviZaPlatform.Instance);

                PriviZaProjectServer.TryRegisterAIToken();
                RhinoCode.ProjectServers.Register(PriviZaProjectServer.Instance);
                RhinoCode.Logger.Info($"Operating System: {Environment.OSVersion}");

                // Only reached the first time the platform is created, so later calls with
                // startServer true do not start a server.
                if (startServer)
                    StartScriptServer(PriviZaPlatform.Instance);

                _startedPlatform = true;
            }
        }

        public static void StartScripting(bool startServer = true)
        {
            StartPlatform(startServer);
            PrepareLanguages();
        }

        public static void StartScriptEditing(bool startServer = true)
        {
            StartScripting(startServer);
            // Without an Eto platform, for example when running headless, no theme is registered.
            if (Eto.Platform.Instance == null)
                return;

            var editorOptions = new EditorGeneralOptionsVM("shared");
            editorOptions.TryLoadPrefs(EditorPrefs.Shared);

            // Zen mode from the shared editor preferences picks both the theme name and its
            // ZenMode flag.
            var theme = new PriviZaTheme(GetThemeSource(), name: editorOptions.ZenMode? "Color Has Meaning": "Rhino (Classic)")
            {
                ZenMode = editorOptions.ZenMode
            };
            ThemeRegistry.Service.RegisterTheme(theme, activate: true);
        }

        /// <summary>
        /// In design mode, themes are read from the themes folder if it exists; otherwise a message
        /// is written and, as outside design mode, the themes built into the assembly are used.
        /// </summary>
        static ThemeSource GetThemeSource()
        {
            if (_designMode)
            {
                if (PriviZaPathThemeSource.HasThemesFolder())
                {
                    return new PriviZaPathThemeSource("rhino", "rhino.zen");
                }

                RhinoApp.WriteLine("Themes path does not exist at \"~/.rhinocode/themes\". Copy all icons from rhino/ and rhino.zen/ folders to this path and activate design mode");
            }

            return new PriviZaAssemblyThemeSource("rhino", "rhino.zen");
        }

        // PriviZa Language Specific

        public static void StartScriptingLanguages(LanguageSpec spec, bool startServer = true)
        {
            if (IsScriptingLanguageStarted(spec))
                return;

            // When progress goes to the console, or there is no Eto application, the overload that
            // takes a responder does the work and writes progress to Rhino.
            if (RhinoCode.ReportProgressToConsole || Application.Instance == null)
            {
                StartScriptingLanguages(new RhinoWriteQueryResponder(), spec, startServer);
                return;
            }

            StartScriptEditing(startServer);

            // Waits on the UI thread until the language status is complete, then hides the
            // progress bar it was using.
            Application.Instance?.Invoke(() =>
            {
                // NB: this triggers async downloading and initing of languages
                RhinoCode.Languages
                         .WaitStatusComplete(spec, new RhinoProgressBarLanguageQueryResponder());
                StatusBar.HideProgressMeter();
            });
        }


        // runtime public methods for rhinocode into priviza

        public static void StartScriptingLanguages(ILanguageQueryResponder responder, LanguageSpec spec, bool startServer = true)
        {
            // Starts the platform, languages and editor first, then blocks until the language has
            // finished starting, reporting through the given responder.
            if (IsScriptingLanguageStarted(spec))
                return;

            StartScriptEditing(startServer);

            // NB: this triggers async downloading and initing of languages
            RhinoCode.Languages.WaitStatusComplete(spec, responder);
        }

        /// <summary>
        /// Follows the same route as the synchronous version, but returns a task instead of
        /// blocking; if the language is already started, the task is already complete.
        /// </summary>
        public static Task StartScriptingLanguagesAsync(LanguageSpec spec, bool startServer = true)
        {
            if (IsScriptingLanguageStarted(spec))
                return Task.CompletedTask;

            if (RhinoCode.ReportProgressToConsole || Application.Instance == null)
            {
                return StartScriptingLanguagesAsync(new RhinoWriteQueryResponder(), spec, startServer);
            }

            StartScriptEditing(startServer);

            // The task returned is the one from the UI-thread invocation, which waits for the
            // language and then hides the progress bar.
            return Application.Instance?.InvokeAsync(async () =>
            {
                // NB: this triggers async downloading and initing of languages
                await RhinoCode.Languages
                         .WaitStatusCompleteAsync(spec, new RhinoProgressBarLanguageQueryResponder());
                StatusBar.HideProgressMeter();
            });
        }

        /// <summary>
        /// Returns the registry's wait task directly, with progress going to the caller's
        /// responder.
        /// </summary>
        public static Task StartScriptingLanguagesAsync(ILanguageQueryResponderAsync responder, LanguageSpec spec, bool startServer = true)
        {
            if (IsScriptingLanguageStarted(spec))
                return Task.CompletedTask;

            StartScriptEditing(startServer);

            // NB: this triggers async downloading and initing of languages
            return RhinoCode.Languages.WaitStatusCompleteAsync(spec, responder);
        }

        // registration for priviza into rhinocode

        static readonly Guid s_rhinocodepluginId = new Guid("c9cba87a-23ce-4f15-a918-97645c05cde7");
        /// <summary>
        /// Name of the Python 3 configuration entry that turns on language server logs.
        /// </summary>
        const string PYTHON3_LANGSERVER_LOGS_FLAG = "python3.enableLSPLogs";

        /// <summary>
        /// Holds the started Python 3 language so the closing handler can shut it down.
        /// </summary>
        static object s_cpyInstance;

        /// <summary>
        /// Only Python 3 specs are changed; the log capture setting is copied in and defaults to
        /// false when the key is missing, and if the plugin has no settings the configs are left as
        /// they are.
        /// </summary>
        public static void ApplyPythonConfigs(LanguageSpec spec, PythonLanguageConfigs configs)
        {
            if (LanguageSpec.Python3.Matches(spec))
            {
                var setting = PersistentSettings.FromPlugInId(s_rhinocodepluginId);
                if (setting is not null)
                    configs["python3.enableLSPLogs"] = setting.GetBool(RHINOCODEPLUGIN_OPTION_CAPTURE_PYTHON3_SERVER_LOGS, false);
            }
        }

        /// <summary>
        /// A failure to create or start the server is written to the command line and does not stop
        /// platform start-up; _startedServer then stays false.
        /// </summary>
        static void StartScriptServer(IPlatform platform)
        {
            if (_startedServer)
                return;

            try
            {
                s_pipeServer = new PriviZaServer(platform);
                ((PriviZaServer)s_pipeServer).Start();
                
                // Stops the server when Rhino closes, provided one was stored.
                RhinoApp.Closing += (s, e) =>
                {
                    if (s_pipeServer is PriviZaServer server)
                        server.Stop();
                };
                _startedServer = true;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error registering rhincode server | {ex}");
            }
        }

        /// <summary>
        /// Registers the Eto file, Rhino files and console HTTP storage sites once per process.
        /// </summary>
        static void PrepareStorageSites()
        {
            if (_registeredStorageSites)
                return;

            RhinoCode.StorageSites.TryRegister(new EtoFileStorageSite());
            RhinoCode.StorageSites.TryRegister(new RhinoFilesStorageSite());
            // The console HTTP site needs the host from PriviZaPlatform, which is not created
            // until after this call.
            RhinoCode.StorageSites.TryRegister(new ConsoleHttpStorageSite(PriviZaPlatform.InstanceHost));

            _registeredStorageSites = true;
        }
        /// <summary>
        /// Registers the user library and NuGet environments and a Yak environment, once per
        /// process.
        /// </summary>
        static void PreparePackageEnvirons()
        {
            if (_registeredPackageEnvirons)
                return;

            RhinoCode.PackageEnvirons.TryRegister(LibraryFileEnvirons.User);
            RhinoCode.PackageEnvirons.TryRegister(NuGetEnvirons.User);
            RhinoCode.PackageEnvirons.TryRegister(new YakEnvirons());

            _registeredPackageEnvirons = true;
        }

        /// <summary>
        /// Each language is registered with an identity, its capabilities, its specifiers and a
        /// function that starts it; the text languages all share TextLoader.StartTextLanguage.
        /// </summary>
        static void PrepareLanguages()
        {
            if (_registeredLanguages)
                return;

            // Text-Based Languages are internal, available by default and dont require reporters and script-server for init
            RhinoCode.Languages.Register(new LanguageIdentity("Plain Text", "teltera.rhinocode.text", new Version(1, 0)),
                                         TextLoader.TextCapabilities,
                                         TextLoader.TextSpecifiers,
                                         TextLoader.StartTextLanguage);

            RhinoCode.Languages.Register(new LanguageIdentity("JSON", "teltera.rhinocode.json", new Version(1, 0)),
                                         TextLoader.JSONCapabilities,
                                         TextLoader.JSONSpecifiers,
                                         TextLoader.StartTextLanguage);

            RhinoCode.Languages.Register(new LanguageIdentity("Yaml", "teltera.rhinocode.yaml", new Version(1, 0)),
                                         TextLoader.YamlCapabilities,
                                         TextLoader.YamlSpecifiers,
                                         TextLoader.StartTextLanguage);

            RhinoCode.Languages.Register(new LanguageIdentity("Xml", "teltera.rhinocode.xml", new Version(1, 0)),
                                         TextLoader.XmlCapabilities,
                                         TextLoader.XmlSpecifiers,
                                         TextLoader.StartTextLanguage);

            RhinoCode.Languages.Register(new LanguageIdentity("Ini", "teltera.rhinocode.ini", new Version(1, 0)),
                                         TextLoader.IniCapabilities,
                                         TextLoader.IniSpecifiers,
                                         TextLoader.StartTextLanguage);

            RhinoCode.Languages.Register(new LanguageIdentity("Git Files", "teltera.rhinocode.gitdotfile", new Version(1, 0)),
                                         TextLoader.GitCapabilities,
                                         TextLoader.GitSpecifiers,
                                         TextLoader.StartTextLanguage);

            RhinoCode.Languages.Register(new LanguageIdentity("Markdown", "teltera.marked.markdown", new Version(1, 0)),
                                         TextLoader.MarkdownCapabilities,
                                         TextLoader.MarkdownSpecifiers,
                                         TextLoader.StartTextLanguage);


            // External Languages are aysnc servers and require progress reporting while init
            RhinoCode.Languages.Register(new LanguageIdentity("Python", "teltera.pythonnet.python", new Version(3, 13, 13)),
                                         Python3Loader.Capabilities,
                                         Python3Loader.Specifiers,
                                         identity =>
                                         {
                                             s_cpyInstance = Python3Loader.StartPython3Language(identity);
                                             return (ILanguage)s_cpyInstance;
                                         });

            RhinoCode.Languages.Register(new LanguageIdentity("IronPython", "teltera.ironpython.python", new Version(2, 7, 12)),
                                         Python2Loader.Capabilities,
                                         Python2Loader.Specifiers,
                                         Python2Loader.StartPython2Language);

            RhinoCode.Languages.Register(new LanguageIdentity("C#", "teltera.roslyn.csharp", new Version(10, 0)),
                                         RoslynLoader.Capabilities,
                                         RoslynLoader.Specifiers,
                                         RoslynLoader.StartCSharpLanguage);

            RhinoCode.Languages.Register(new LanguageIdentity("Grasshopper", "teltera.gh1.grasshopper", new Version(1, 0)),
                                         GrasshopperLoader.Grasshopper1Capabilities,
                                         GrasshopperLoader.Grasshopper1Specifiers,
                                         GrasshopperLoader.StartGrasshopper1Language);


            // Shutdown only happens if the Python 3 language was started and stored as a
            // TelteRaPython instance.
            RhinoApp.Closing += (s, e) =>
            {
                if (s_cpyInstance is Python3 py3)
                {
                    py3.Shutdown();
                }
            };

            _registeredLanguages = true;
        }

        static void PrepareFromSettings()
        {
            // Applies the root path override, starts an untracked purge of environment files with
            // a 60-day span, and sets the preferred .NET Core framework to 8.0.14.
            var setting = PersistentSettings.FromPlugInId(s_rhinocodepluginId);
            if (setting is not null)
            {
                // "override the default environment location" for users with create rhinocode environment/machine folwders
                var rootFile = setting.GetString(RHINOCODEPLUGIN_OPTION_ROOTPATH, null);
                // A missing or blank root path keeps the default directory.
                if (!string.IsNullOrWhiteSpace(rootFile))
                    RhinoCode.SetDirectory(rootFile);
            }

            // run purge to cleanup environment files for package specifiers
            _ = RhinoCode.RunPurgeAsync(TimeSpan.FromDays(60));

            // target .NET 8
            RhinoCode.PreferredNETCoreFramework = TargetFramework.NETCore(8, 0, 14);
       }
    }
}
