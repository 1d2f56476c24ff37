/*
 * Exports documentation as a static HTML site. Run asks for a source folder (or 'live' for the
 * in-process database) and an output folder, then deletes stale output subfolders. It then
 * temporarily changes process-wide painter, font and settings values, builds a renderer over the
 * chosen database and writes the site. Every step reports through Log, which writes to the command
 * line and appends to a temp log file that each run deletes first. An exception in the main phase
 * is logged with its inner causes and stack trace and returns Result.Failure, and the finally
 * block puts the changed values back whatever happened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DocumentationPlatform;
using Grasshopper2.Documentation;
using Rhino;
using Rhino.Commands;
using Rhino.Input;

namespace GrasshopperPlugin
{
  /// <summary>Exports the Grasshopper 2 documentation (plus images) as a self-contained static HTML site.</summary>
  [Guid("B7A3F2E4-1C6D-4A9B-8E5F-3D2C1B0A9E87")]
  [CommandStyle(Style.Hidden)]
  public class Grasshopper2DocumentationSiteExportCommand : Grasshopper2AbstractCommand
  {
    public override string EnglishName => "GH2DocsSiteExport";

    /// <summary>Font used for labels in component and example images.</summary>
    private static readonly LabelFontFamily LabelFont = LabelFontFamily.VictorMono;

    /// <summary>The label font at 0.925× its stock size.</summary>
    private static readonly float LabelFontScale = 0.925f;

    /// <summary>
    /// A fixed path in the temp folder. Run deletes it at the start, so the file holds only the
    /// latest run, and Log appends to it line by line.
    /// </summary>
    private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "gh2docsexport.log");

    /// <summary>
    /// Run checks only for VictorMono, which installs the embedded mono family; with any other
    /// value the mono family is left unchanged.
    /// </summary>
    private enum LabelFontFamily { VictorMono, Sans, MachineMono }

    /// <summary>Returns the first run of 7 to 40 hex characters in the text, lowercased, or null.</summary>
    private static string HexSha(string text)
    {
      // Null or blank text gives null, so callers can chain fallbacks with ??.
      if (string.IsNullOrWhiteSpace(text)) return null;
      // The word boundaries reject runs inside longer hex strings: a 41-character hex run has no
      // boundary after 40 characters, so nothing matches, while 'abc1234-dirty' gives 'abc1234'.
      var m = Regex.Match(text, @"\b[0-9a-fA-F]{7,40}\b");
      return m.Success ? m.Value.ToLowerInvariant() : null;
    }

    /// <summary>Always-on file log, mirrored to the command line.</summary>
    private static void Log(string message)
    {
      // The command line is written first, so the message still shows when the file append fails.
      RhinoApp.WriteLine("[GH2DocsSiteExport] " + message);
      // The timestamp is local time with no date, and each call opens the file and appends one
      // line.
      try { File.AppendAllText(LogFile, $"{DateTime.Now:HH:mm:ss} {message}{Environment.NewLine}"); }
      catch { /* logging must never be the reason the export fails */ }
    }

    /// <summary>
    /// Returns the GetString result when either prompt is not completed, Failure for a missing
    /// source folder or an empty output folder, and otherwise the result of the guarded export
    /// phase.
    /// </summary>
    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Start each run with a fresh log so the file reflects exactly the export we just did.
      try { File.Delete(LogFile); } catch { }
      // Timing starts before the prompts, so the reported duration includes the time spent
      // answering them.
      var t = Stopwatch.StartNew();
      Log("=====================================================================");
      Log($"Starting. Rhino {RhinoApp.Version}, {RuntimeInformation.FrameworkDescription} on {RuntimeInformation.OSDescription}.");
      Log($"Run mode: {mode}. Current directory: {Directory.GetCurrentDirectory()}");

      // The assets/ folder is where logo/favicon/fonts are copied from, and must sit beside the
      // generator assembly or those go missing.
      string pluginDir = Path.GetDirectoryName(typeof(StaticDocumentation.Renderer).Assembly.Location) ?? "(unknown)";
      var assetsDir = Path.Combine(pluginDir, "assets");
      Log("Generator assembly: " + typeof(StaticDocumentation.Renderer).Assembly.Location);
      Log("Expected assets folder: " + assetsDir + " — " + (Directory.Exists(assetsDir) ? "found" : "MISSING (logo/favicon/fonts will be absent)"));

      // Passed by ref to GetString, which uses it as the starting value and fills it with the
      // typed text.
      var source = string.Empty;

      Log("Prompting for the documentation source folder (or 'live' for the in-process database)…");
      var result = RhinoGet.GetString("Documentation source folder, or 'live' for the in-process database",
        acceptNothing: false, ref source);
      if (result != Result.Success) { Log($"No source given (GetString returned {result}). Aborting."); return result; }
      // Trimming whitespace and then quotes turns a pasted  "C:\docs"  into C:\docs.
      source = (source ?? string.Empty).Trim().Trim('"');

      // The match ignores case, so 'LIVE' or 'Live' also selects the in-process database instead
      // of a folder.
      var live = string.Equals(source, "live", StringComparison.OrdinalIgnoreCase);
      if (live)
      {
        Log("Mode: LIVE — exporting the in-process Docs.Database (core + custom + plugin docs, as loaded).");
      }
      else
      {
        Log($"Mode: FOLDER — source \"{source}\"");
        if (!Directory.Exists(source)) { Log("That folder does not exist. Aborting."); return Result.Failure; }
        // SafeCount keeps an unreadable subfolder from aborting the run; the count is then logged
        // as ?(ExceptionType).
        Log($"  Source folder contains {SafeCount(() => Directory.GetFiles(source, "*", SearchOption.AllDirectories).Length)} files (recursively).");
      }

      var outputFolder = string.Empty;
      Log("Prompting for the output folder…");
      result = RhinoGet.GetString("Output folder for the static site", acceptNothing: false, ref outputFolder);
      if (result != Result.Success) { Log($"No output folder given (GetString returned {result}). Aborting."); return result; }
      outputFolder = (outputFolder ?? string.Empty).Trim().Trim('"');
      // The output folder is not required to exist, since the site writer may create it, but an
      // empty path cannot be used.
      if (string.IsNullOrWhiteSpace(outputFolder)) { Log("Output folder was empty. Aborting."); return Result.Failure; }
      Log($"Output folder: \"{outputFolder}\" ({(Directory.Exists(outputFolder) ? "exists — will be overwritten" : "will be created")})");

      // Existing folders in the output folder describe the previous export; leaving them around would
      // keep stale files. The source folder is never touched.
      foreach (var stale in new[] { "images", "terms", "topics", "specs", "assets" })
      {
        // Only these five named subfolders are deleted; any other files in the output folder are
        // left in place.
        var dir = Path.Combine(outputFolder, stale);
        if (!Directory.Exists(dir)) continue;
        // In live mode there is no source folder to protect, so each listed folder that exists is
        // deleted.
        if (!live)
        {
          // A folder that is, or lies inside, or contains the source folder belongs to the sources.
          var sep = Path.DirectorySeparatorChar.ToString();
          // Both paths are made full with exactly one trailing separator. That way C:\out\images
          // and C:\out\images\ compare equal, while C:\out\images does not count as lying inside
          // C:\out\imagesX.
          var fullDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + sep;
          var fullSource = Path.GetFullPath(source).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + sep;
          // Overlap in either direction blocks the delete, ignoring case. With output C:\docs\out
          // and source C:\docs, the images folder starts with the source and hits the first test.
          // With source C:\site\topics\en and output C:\site, the source starts with the topics
          // folder and hits the second test.
          if (fullDir.StartsWith(fullSource, StringComparison.OrdinalIgnoreCase) || fullSource.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase))
          {
            Log($"  WARNING: \"{stale}\" overlaps the source folder and was not purged.");
            continue;
          }
        }
        // A failed delete is only logged, so the export continues and old files may sit beside the
        // new ones.
        try { Directory.Delete(dir, recursive: true); Log($"  Purged stale \"{stale}\" folder from a previous export."); }
        catch (Exception ex) { Log($"  WARNING: could not purge \"{stale}\" ({ex.GetType().Name}: {ex.Message}); stale files may remain."); }
      }

      // These locals record what finally must undo. Each is set just around its own change, so
      // finally restores only what was actually read or changed before a failure.
      bool? userAutomaticDoc = null;
      Database liveDatabase = null;         // the in-process database; its image folder is restored afterwards
      string previousImageFolder = null;
      bool fontInstalled = false;
      bool fontSizeInstalled = false;
      try
      {
        Log("Loading all scoped component plugins so the component registry (ObjectProxies) is populated…");
        Log("  (this is what lets the icon / object-preview / example-file painters draw real images)");
        try
        {
          // Loading the plugins fills the component registry that the painters draw from. A throw
          // here is logged and the export goes on.
          var (pluginsLoaded, pluginsFailed) = Grasshopper2.Framework.PluginServer.LoadAllScopedPlugins();
          Log($"  Plugins loaded: {pluginsLoaded}, failed: {pluginsFailed}. Registry now holds {SafeCount(() => Grasshopper2.Framework.ObjectProxies.Count)} object proxies.");
        }
        catch (Exception ex) { Log($"  WARNING: plugin load threw {ex.GetType().Name}: {ex.Message} — continuing; registry-bound images may be blank."); }

        // The embedded Victor Mono does not depend on the fonts installed on this machine.
        if (LabelFont == LabelFontFamily.VictorMono)
        {
          // fontInstalled is set only after SetMonoFamily returns, so finally resets the family
          // only when this call has run.
          try
          {
            var bundled = Grasshopper2.Eto.Drawing.StandardFonts.EmbeddedMonoFamily;
            if (bundled != null)
            {
              Grasshopper2.Eto.Drawing.StandardFonts.SetMonoFamily(bundled);
              fontInstalled = true;
              Log($"  Code font for previews: bundled '{bundled.Name}' — independent of installed fonts.");
            }
            else Log("  WARNING: bundled Victor Mono could not be loaded; previews will use the machine's own mono font.");
          }
          catch (Exception ex) { Log($"  WARNING: could not install the bundled code font ({ex.GetType().Name}: {ex.Message}); previews will use the machine's own mono font."); }
        }

        // The documentation previews are painted by this Rhino.
        Grasshopper2.Documentation.Painter.PreviewRasterizer = StaticDocumentation.WpfPreviewRasterizer.TryCreate(Log);
        // These export values replace the 6 and 3 that finally writes back afterwards.
        Grasshopper2.Documentation.Painter.PreviewScale = 8;
        Grasshopper2.Documentation.Painter.ExampleScaling = 5;
        Log($"  Preview render scale: components {Grasshopper2.Documentation.Painter.PreviewScale}x (declared 4x density), examples {Grasshopper2.Documentation.Painter.ExampleScaling}x.");

        // The label font for the raster painters (StandardFonts.Mono), regular weight.
        Log($"  Label font for previews: {LabelFont}, regular (StandardFonts.Mono).");
        // fontSizeInstalled is set only after this call returns, and it tells finally to set the
        // scale back to 1.
        Grasshopper2.Eto.Drawing.StandardFonts.SetMonoScale(LabelFontScale);
        fontSizeInstalled = true;
        Log($"  Label size for previews: {LabelFontScale:F2} x the editor size.");

        // Force automatic documentation content on for the duration of the export, and put the
        // user's value back afterwards.
        var autoDocSetting = Grasshopper2.Settings.AutomaticDocumentationContent;
        // The user's value is captured before any change, so finally can write it back only when
        // it differs.
        userAutomaticDoc = autoDocSetting.Value;
        if (!autoDocSetting.Value) autoDocSetting.Value = true;
        Log($"  User setting AutomaticDocumentationContent = {userAutomaticDoc} (export forces true so every component gets a page)");

        var imagesOutDir = Path.Combine(outputFolder, "images");
        // fullName stays null in folder mode, so the renderer gets no spec namer there.
        System.Func<System.Guid, string[]> fullName = null;
        string rendererSource;
        Database database;
        if (live)
        {
          database = Grasshopper2.Documentation.Docs.Database;
          Log("Refreshing the in-process database (Docs.Database.UpdateFiles) to capture parse errors…");
          // Refreshing the live database brings its LoadErrors up to date before ReportLoadErrors
          // reads them.
          database.UpdateFiles();

          // A throwaway temp path stands in as the renderer's source folder.
          rendererSource = Path.Combine(Path.GetTempPath(), "g2-live-no-source");

          // Spec names come from the live component registry.
          fullName = (id) =>
          {
            // An unknown id gives null. Otherwise the result is the name followed by the chapter
            // when one is set: a proxy named Add in chapter Maths gives [Add, Maths].
            var proxy = Grasshopper2.Framework.ObjectProxies.FindById(id);
            if (proxy is null) return null;
            var chapter = proxy.Nomen.Chapter;
            return string.IsNullOrWhiteSpace(chapter)
              ? new[] { proxy.Nomen.Name }
              : new[] { proxy.Nomen.Name, chapter };
          };

          Log("  Spec names will come from the live component registry.");
        }
        else
        {
          Log("Creating a fresh, painter-equipped database (Docs.CreateExportDatabase) from the source folder…");
          // Folder mode builds a separate database, so the in-process one is left alone and
          // liveDatabase stays null.
          database = Grasshopper2.Documentation.Docs.CreateExportDatabase();
          Log("  Adding documentation directory and updating file caches…");
          database.AddDirectory(source);

          // Parse the files now, so Database.LoadErrors can report each broken file by path.
          database.UpdateFiles();

          rendererSource = source;
          // Logs the folder two levels above the source: a source of C:\repo\docs\content logs
          // C:\repo.
          Log($"  (spec names resolved from component source under {Path.GetFullPath(Path.Combine(source, "..", ".."))}, if present)");
        }

        // Point the database at a freshly emptied temp folder, so every preview is painted anew.
        var ourCacheFolder = Path.Combine(Path.GetTempPath(), "g2docsite-images") + System.IO.Path.DirectorySeparatorChar;
        // Deleting and then recreating the folder empties the cache. If either step fails, the
        // export carries on with whatever the folder holds.
        try { if (Directory.Exists(ourCacheFolder)) Directory.Delete(ourCacheFolder, true); Directory.CreateDirectory(ourCacheFolder); }
        catch (Exception ex) { Log($"  WARNING: could not clear the preview cache {ourCacheFolder} ({ex.GetType().Name}: {ex.Message}); stale previews may be served."); }

        // The previous folder is saved only in live mode, and finally restores it when both values
        // are non-null.
        if (live) { liveDatabase = database; previousImageFolder = database.ImageFolder; }
        database.ImageFolder = ourCacheFolder;
        Log($"  Preview image cache: {ourCacheFolder} (emptied; every preview is painted by this Rhino)");

        Log($"Database sees: {SafeCount(() => database.Terms.Count())} terms, {SafeCount(() => database.Topics.Count())} topics, {SafeCount(() => database.Specs.Count())} specs.");
        // This runs before the renderer is built, so parse errors are listed and the manifest is
        // written even if rendering fails later.
        ReportLoadErrors(database, outputFolder);

        try
        {
          var assembly = typeof(Grasshopper2DocumentationSiteExportCommand).Assembly;

          var commit = string.Empty;
          // The resource is optional; a missing stream leaves commit empty, and the version
          // attribute is tried instead.
          using (var stream = assembly.GetManifestResourceStream("g2docs.commit"))
            if (stream is not null) using (var reader = new StreamReader(stream)) commit = reader.ReadToEnd().Trim();
          var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;
          // The text after '+' is the fallback: '1.2.3+abc1234def' gives abc1234def.
          var plus = version.IndexOf('+');
          var ghSha = HexSha(commit) ?? (plus >= 0 ? HexSha(version.Substring(plus + 1)) : null);

          var rhinoSha = RhinoApp.VersionControlRevision ?? string.Empty;

          // Template.Build is a process-wide static, and finally sets it back to null after the
          // export.
          StaticDocumentation.Template.Build = new StaticDocumentation.Template.BuildInfo
          {
            RhinoVersion   = RhinoApp.Version.ToString(),
            RhinoBuildDate = RhinoApp.BuildDate,
            RhinoCommit    = HexSha(rhinoSha),

            // The embedded g2docs.commit resource is preferred; the informational version's suffix
            // is the fallback.
            GrasshopperCommit = ghSha,

            Exported       = DateTime.UtcNow,
          };
          Log($"  Build stamp: Rhino {RhinoApp.Version} ({RhinoApp.BuildDate:yyyy-MM-dd}); RhinoApp.VersionControlRevision = '{rhinoSha}' -> {StaticDocumentation.Template.Build.RhinoCommit ?? "n/a"}; g2docs.commit = '{commit}', informational version = '{version}' -> grasshopper2 {ghSha ?? "n/a"}");
        }
        catch (Exception ex)
        {
          // On failure the stamp is cleared, so no partly built stamp is used.
          StaticDocumentation.Template.Build = null;
          Log($"  WARNING: build stamp unavailable ({ex.GetType().Name}: {ex.Message}); the footer will be generic.");
        }

        Log($"Building the renderer. Images collected into: {imagesOutDir}");

        // In live mode rendererSource is a temp path that this method never creates; in folder
        // mode it is the source folder itself.
        var renderer = StaticDocumentation.Renderer.Build(rendererSource, imagesOutDir,
          database: database, specNamer: fullName);
        Log($"  Renderer ready: {renderer.Terms.Count} terms, {renderer.Topics.Count} topics, {renderer.Specs.Count} specs to write.");

        Log($"Writing the static site to {outputFolder}…");
        Log("Example overlap diagnostic: on (lines below marked OVERLAP / clean).");
        // Record what the fonts actually resolved to, and restore the user's CanvasDrawFullNames afterwards.
        try
        {
          // This is a read-only font probe for the log, and a failure in it does not stop the
          // export.
          var diagSkin = Grasshopper2.UI.Skinning.Skin.DefaultLit.Shape;
          var diagCode = diagSkin.FontCode;
          var diagWord = diagSkin.FontWord;
          Log($"  FontCode -> {diagCode.FamilyName} {diagCode.Size:F1}pt | FontWord -> {diagWord.FamilyName} {diagWord.Size:F1}pt | SystemFonts.Label {Eto.Drawing.SystemFonts.Label().Size:F1}pt");
          Log($"  User setting CanvasDrawFullNames = {Grasshopper2.Settings.CanvasDrawFullNames.Value} (export forces false below)");
        }
        catch (Exception ex) { Log($"  (font probe failed: {ex.GetType().Name}: {ex.Message})"); }
        // Both diagnostic hooks are static and point at Log only while WriteStaticSite runs; the
        // inner finally clears them.
        Grasshopper2.Documentation.Painter.OverlapReport = (Action<string>)Log;
        StaticDocumentation.Rewriter.DiagnosticReport = (Action<string>)Log;
        var drawFullNamesSetting = Grasshopper2.Settings.CanvasDrawFullNames;
        var userDrawFullNames = drawFullNamesSetting.Value;
        // The setting is switched off only when it was on and switched back on afterwards, so a
        // user who had it off sees no change.
        if (userDrawFullNames) drawFullNamesSetting.Value = false;
        // The inner finally restores the setting and clears the hooks even when writing fails,
        // before the outer catch logs the error.
        try { renderer.WriteStaticSite(outputFolder); }
        finally
        {
          if (userDrawFullNames) drawFullNamesSetting.Value = true;
          Grasshopper2.Documentation.Painter.OverlapReport = null;
          StaticDocumentation.Rewriter.DiagnosticReport = null;
          Log($"  CanvasDrawFullNames restored to user value: {drawFullNamesSetting.Value}");
        }

        t.Stop();
        Log($"Done in {t.Elapsed.TotalSeconds:F1}s.");
        Log($"  Images copied : {renderer.ImagesCopied}");
        // A registry-bound preview that produced no pixels is counted here, as the log line
        // states.
        Log($"  Images missing: {renderer.ImagesMissing} (registry-bound previews that produced no pixels are counted here)");
        Log($"  Site root     : {Path.GetFullPath(outputFolder)}");
        Log($"  Preview with  : python3 -m http.server -d \"{Path.GetFullPath(outputFolder)}\" 8080");
        Log("=====================================================================");

        return Result.Success;
      }
      catch (Exception e)
      {
        t.Stop();
        Log($"FAILED after {t.Elapsed.TotalSeconds:F1}s: {e.GetType().Name}: {e.Message}");
        // Walks the whole inner-exception chain, one log line per cause.
        for (var inner = e.InnerException; inner is not null; inner = inner.InnerException)
          Log($"  caused by {inner.GetType().Name}: {inner.Message}");
        Log("Stack trace:");
        // Splitting on \n and trimming the end also drops any \r, so each stack frame gets its own
        // log line.
        foreach (var line in (e.StackTrace ?? string.Empty).Split('\n'))
          Log("  " + line.TrimEnd());
        return Result.Failure;
      }
      finally
      {
        // These are process-wide statics; put them back however the export went, so a long-running
        // Rhino isn't left painting documentation with our settings.
        Grasshopper2.Documentation.Painter.PreviewSkin = null;
        Grasshopper2.Documentation.Painter.PreviewRasterizer = null;
        // These write the constants 6 and 3 back, along with clearing the rasterizer and skin.
        Grasshopper2.Documentation.Painter.PreviewScale = 6;
        Grasshopper2.Documentation.Painter.ExampleScaling = 3;
        // Only the live database has a saved folder; the export database from folder mode is not
        // touched here.
        if (liveDatabase is not null && previousImageFolder is not null)
        {
          try { liveDatabase.ImageFolder = previousImageFolder; }
          catch (Exception ex) { Log($"  WARNING: could not restore the in-app preview cache folder ({ex.GetType().Name}: {ex.Message})."); }
        }
        StaticDocumentation.Template.Build = null;
        if (fontSizeInstalled)
        {
          try { Grasshopper2.Eto.Drawing.StandardFonts.SetMonoScale(1f); }
          catch (Exception ex) { Log($"  WARNING: could not restore the mono font size ({ex.GetType().Name}: {ex.Message})."); }
        }
        if (fontInstalled)
        {
          try { Grasshopper2.Eto.Drawing.StandardFonts.SetMonoFamily(null); Log("  Mono font restored to the user's own typeface setting."); }
          catch (Exception ex) { Log($"  WARNING: could not restore the mono font ({ex.GetType().Name}: {ex.Message})."); }
        }
        // HasValue means the setting was read, and it is written back only when it differs from
        // the captured value.
        if (userAutomaticDoc.HasValue)
        {
          var autoDocSetting = Grasshopper2.Settings.AutomaticDocumentationContent;
          if (autoDocSetting.Value != userAutomaticDoc.Value) autoDocSetting.Value = userAutomaticDoc.Value;
          Log($"  AutomaticDocumentationContent restored to user value: {autoDocSetting.Value}");
        }
      }
    }

    /// <summary>Logs every file the database could not parse, and writes the list to
    /// <c>_parse-errors.txt</c> in the output folder.</summary>
    private static void ReportLoadErrors(Database database, string outDir)
    {
      var errors = database.LoadErrors;
      // A null list and an empty list both count as a clean parse.
      if (errors is null || errors.Count == 0)
      {
        Log("Parse check: OK — every documentation file parsed cleanly.");
        return;
      }

      Log($"PARSE ERRORS: {errors.Count} file(s) failed to parse and were DROPPED from the site:");
      foreach (var e in errors) Log($"  ✗ {e.Path}  —  {e.Reason}");

      try
      {
        // The output folder is created if needed, because this runs before the renderer writes
        // anything there.
        Directory.CreateDirectory(outDir);
        var manifest = Path.Combine(outDir, "_parse-errors.txt");
        // The manifest has one line per failed file: its path, a tab, then the reason.
        File.WriteAllLines(manifest, errors.Select(e => $"{e.Path}\t{e.Reason}"));
        Log($"  (also written to {manifest} for CI)");
      }
      catch (Exception ex) { Log($"  (could not write the parse-error manifest: {ex.Message})"); }
    }

    /// <summary>Diagnostics must never kill the export: a count that throws is reported as "?(ExceptionType)".</summary>
    private static string SafeCount(Func<int> count)
    {
      // For example, a count that throws UnauthorizedAccessException gives
      // ?(UnauthorizedAccessException).
      try { return count().ToString(); }
      catch (Exception ex) { return $"?({ex.GetType().Name})"; }
    }
  }
}
