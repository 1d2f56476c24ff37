/*
 * Opens one shared script editor window, or focuses it if it already exists. OpenAsync builds
 * launch configs and a view model and loads preferences. While language loading is reported
 * through either a splash or a progress-bar reporter, TryOpenFormAsync loads saved state, wires
 * events, commands and menus, and creates the main form. On success the model keeps the owner
 * window and registers the command object. On failure the model is disposed and cleared, and the
 * test and code openers check for that before using it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino;
using Rhino.PlugIns;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Languages;
using CommandObject = RhinoCodePlatform.PriviZa.Editor.LoadInGrasshopperCommand;

namespace RhinoCodePlatform.PriviZa;

/// <summary>
/// Provides access to the script editor
/// </summary>
public static partial class PriviZaScriptEditor
{
   #region public methods

   /// <summary>
   /// Open or focus the script editor in an async manner
   /// </summary>
   public static async Task OpenAsync()
   {
      // When a form already exists the call only focuses it, so repeated opens share one model and
      // window.
      if (s_form is not null)
      {
         s_form.Focus();
         return;
      }

      Registrar.StartScriptEditing(true);

      var configs = new LaunchConfigs(s_id, s_id)
      {
         EditorHost = PriviZaPlatform.InstanceHost,
         PlatformWriteOutputs = true,
         DebugControls = PriviZaPlatform.Instance.CreateDebugControls(),
         DefaultCulture = PriviZaPlatform.GetDefaultCulture(),
         Culture = PriviZaPlatform.GetCurrentCulture(),
         StorageSite = RhinoCode.StorageSites.LocalSite<Form>(),
      };

      var model = new StandaloneEditorVM(ThemeRegistry.Service, configs)
      {
         Title = s_title
      };
      s_model = model;

      // done stays false if preferences fail to load, so the model is disposed below without a
      // form ever being opened.
      bool done = false;
      var owner = RhinoEtoApp.MainWindowForOwner as Form;

      if (s_model.TryLoadPrefs(EditorPrefs.Shared))
      {
         if (s_model.Options.GeneralOptionsAspect.ShowBanner)
         {
            // The splash falls back to the main window when the owner is not a Form. The splash
            // and responder live to the end of this block, and clearing DataContext afterwards
            // detaches the splash from the model.
            using var splash = new Splash(owner ?? RhinoEtoApp.MainWindow);

            using var responder = s_model.Languages.WithLanguageQueryResponder(splash);

            splash.DataContext = s_model;
            done = await TryOpenFormAsync(owner);
            splash.DataContext = null;
         }
         else
         {
            using var responder = s_model.Languages.WithLanguageQueryResponder(
               new RhinoProgressBarLanguageLoadReporter());
            done = await TryOpenFormAsync(owner);
         }
      }

      if (done)
      {
         s_model.HostWindow = owner;
         s_model.Commands.Register(new CommandObject());
         return;
      }

      // Reached when preferences or state failed to load or form creation threw; clearing s_model
      // lets the next call start over.
      s_model?.Dispose();
      s_model = null;
   }

   /// <summary>
   /// Open or focus the test editor
   /// </summary>
   /// <param name="testsDirectory"></param>
   /// <param name="runTests"></param>
   public static async Task OpenTestsAsync(string testsDirectory, bool runTests)
   {
      await OpenAsync();
      // OpenAsync may fail and leave s_model null, in which case there is nothing to show.
      if (s_model is null)
         return;
      s_model.CurrentBrowser = BrowserTray.Tests;
      // Path.GetFullPath resolves a relative tests directory against the current working directory
      // before the Uri is made.
      await s_model.Tests.Open(new Uri(Path.GetFullPath(testsDirectory)));
      if (runTests)
         await s_model.Tests.Run(null);
   }

   /// <summary>
   /// Try open the script <see cref="ICode"/> inside the editor
   /// </summary>
   public static async Task OpenCodeAsync(ICode script)
   {
      await OpenAsync();
      if (s_model is null)
         return;
      await s_model.Codes.TryAdd(script);
   }

   static async Task<bool> TryOpenFormAsync(Form owner)
   {
      try
      {
         // Events, the preferences handler, commands and menus are set up only after state loads,
         // so they are in place before the form binds to the model.
         if (await s_state.TryLoadAsync(s_model))
         {
            BeginModelEvents(s_model);
            EditorPrefs.Shared.Stored += OnPrefsStored;

            s_model.Commands.BuildCommands();
            s_model.MenuBar.BuildMenus();

            // Subscribers receive the model after commands and menus are built but before the
            // window exists.
            ScriptEditorOpening?.Invoke(s_model);

            var form = new MainEditor(owner, null, null, true);
            form.DataContext = s_model;
            s_form = form;
            s_model.Window = s_form;

            s_form.BeginEdit();

            return true;
         }
      }
      catch (Exception ex)
      {
         // Any partly created form is disposed and the error is written to the Rhino command line;
         // the method then returns false.
         s_form?.Dispose();
         s_form = null;
         RhinoApp.WriteLine($"Error opening script editor form | {ex}");
      }

      return false;
   }

   #endregion  // public methods
}
