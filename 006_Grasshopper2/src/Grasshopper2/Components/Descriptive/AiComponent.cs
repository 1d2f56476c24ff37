using Grasshopper2.Doc;
using Grasshopper2.Expressions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using GrasshopperIO;
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Grasshopper2.Parameters;
using Eto.Drawing;
using Grasshopper2.Localisation;
using Grasshopper2.Eto.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Grasshopper2.Components.Descriptive
{
  [IoId("00000000-a054-4c2b-9723-56cfe1c5860f")]
  public sealed class AiComponent :
    Component
  {
    #region Nomenclature and Constructors

    private const string DefaultInfo =
      "A component written by a Large Language Model at the behest of the user.";

    public AiComponent() :
      base(new Nomen("AI Component", DefaultInfo, "Params", "Util", 0, Rank.Hidden))
    {
      // Statistics changes can alter what the attributes draw, so the layout is refreshed on every
      // change.
      Statistics.Changed += (_, __) => OnLayoutChanged();
    }

    public AiComponent(IReader reader) :
      base(reader)
    {
      Statistics.Changed += (_, __) => OnLayoutChanged();
      // Each item is optional. A failure partway through is logged and leaves the remaining fields
      // unset rather than failing the whole load. The compiled logic is rebuilt later, in
      // PreProcess.
      try
      {
        if (reader.HasItem("UserPrompt")) this.UserPrompt = reader.String("UserPrompt");
        if (reader.HasItem("SourceCode")) this.SourceCode = reader.String("SourceCode");
        if (reader.HasItem("LastInteractionMessage"))
          this.LastInteractionMessage = reader.Storable<Message>("LastInteractionMessage");
      }
      catch (Exception ex)
      {
        Diagnostics.Logger.Add(ex, "AiComponent.AiComponent(IReader)");
      }
    }

    #endregion Nomenclature and Constructors

    #region Storage

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // Empty values are not written. The reader's HasItem checks make missing items harmless.
      if (!string.IsNullOrEmpty(this.UserPrompt)) writer.String("UserPrompt", this.UserPrompt);
      if (!string.IsNullOrEmpty(this.SourceCode)) writer.String("SourceCode", this.SourceCode);
      if (this.LastInteractionMessage != null) writer.Storable("LastInteractionMessage", this.LastInteractionMessage);
    }

    protected override IAttributes CreateAttributes()
    {
      return new AiComponentAttributes(this);
    }

    #endregion Storage

    #region Sockets

    protected override void AddInputs(InputAdder inputs) { }
    protected override void AddOutputs(OutputAdder outputs) { }

    #endregion Sockets

    #region Run State

    private IAiBackend _backend;

    // Set once the lazy creation of the default back-end has been attempted
    // (or a back-end has been assigned explicitly), so a missing key doesn't
    // trigger a fresh lookup on every access.
    private bool _backendInitialised;

    internal const int ClarificationBudget = 3;
    internal const int CompileFailureBudget = 10;
    internal const int SymbolLookupBudget = 100;
    internal const int ExampleLookupBudget = 25;
    internal const int MisbehaviourBudget = 5;

    /// <summary>
    /// Set when deserialisation has tried (and possibly failed) to repopulate
    /// _logic from SourceCode. Prevents repeated recompiles per solution cycle
    /// if the serialised source no longer compiles in the current environment.
    /// </summary>
    private bool _logicRestoreAttempted;

    #endregion Run State

    #region Currently Compiled Source Code

    private string _code;

    public InteractionStatistics Statistics { get; } = new InteractionStatistics();

    public string Transcript { get; private set; } = string.Empty;

    #endregion Currently Compiled Source Code

    #region Documentation

    /// <summary>
    /// Documentation backend used by the LookupSymbol tool. Settable so tests can inject a fixed corpus.
    /// </summary>
    public IAiSdkDocs Docs { get; set; } = new InMemoryAiSdkDocs();

    #endregion Documentation

    #region Backend mgmt

    public IAiBackend Backend
    {
      get
      {
        // The flag is set before creating, so a missing key gives a null back-end without a fresh
        // key-store lookup on every later access.
        if (!this._backendInitialised)
        {
          this._backendInitialised = true;
          this._backend = CreateDefaultBackend();
        }
        return this._backend;
      }
      private set
      {
        // Assigning, even null, marks the back-end as initialised, so an explicit null is never
        // replaced by lazy creation.
        this._backend = value;
        this._backendInitialised = true;
      }
    }

    /// <summary>
    /// Persisted across sessions and instances so the user's provider choice
    /// survives Rhino restarts and new component instances. The provider tells
    /// CreateBackend which back-end class to construct (and therefore which API to hit).
    /// </summary>
    private static readonly SettingsFile _settings = SettingsFile.InDefaultFolder("AiComponent");

    private static AiProvider DefaultProvider
    {
      get
      {
        // A missing setting reads as 0 and goes through the same match. Any stored value that
        // matches no AiProvider falls back to Anthropic.
        var id = _settings.Get("DefaultProvider", 0);
        foreach (AiProvider candidate in Enum.GetValues(typeof(AiProvider)))
        {
          if (id == (int)candidate) return candidate;
        }
        return AiProvider.Anthropic;
      }
      set { _settings.Set("DefaultProvider", (int)value); }
    }

    private static IAiBackend CreateDefaultBackend()
    {
      return TryCreateBackend(DefaultProvider, AiKeyStore.Create());
    }

    private static IAiBackend TryCreateBackend(AiProvider provider, IAiKeyStore store)
    {
      // Any failure, including an unrecognised provider from CreateBackend, becomes null. Callers
      // treat null as "needs sign-in".
      try
      {
        string key = store.TryGetKey(provider);
        if (string.IsNullOrWhiteSpace(key)) return null;
        return CreateBackend(provider, key);
      }
      catch
      {
        return null;
      }
    }

    private static IAiBackend CreateBackend(AiProvider provider, string apiKey)
    {
      switch (provider)
      {
        case AiProvider.Google: return new GeminiAiBackend(apiKey);
        case AiProvider.Anthropic: return new AnthropicAiBackend(apiKey);
        case AiProvider.OpenAi:
          return new OpenAiCompatibleBackend(AiProvider.OpenAi, "https://api.openai.com/v1/chat/completions", "gpt-5", apiKey);
        case AiProvider.DeepSeek:
          return new OpenAiCompatibleBackend(AiProvider.DeepSeek, "https://api.deepseek.com/v1/chat/completions", "deepseek-v4-pro", apiKey);
        default: throw new ArgumentOutOfRangeException(nameof(provider));
      }
    }

    /// <summary>
    /// Run on first use: if the active provider already has a stored key, just
    /// build the back-end and let the caller proceed; otherwise show the
    /// provider/key dialog so the user can paste a key (or flip
    /// providers) without leaving Grasshopper. Returns true when a back-end
    /// is now ready; false if the user cancelled or the back-end could not
    /// be created.
    /// </summary>
    private bool TryEstablishBackend()
    {
      var store = AiKeyStore.Create();

      try
      {
        var existing = CreateDefaultBackend();
        if (existing != null)
        {
          this.Backend = existing;
          return true;
        }
      }
      catch
      {
        // fall through to dialog
      }

      var dialog = new AiAccountDialog(DefaultProvider);
      var result = dialog.ShowModal(Editor.ThisOrRhino);
      if (result == null) return false;

      try
      {
        // The key is stored under the provider picked in the dialog, which may differ from the one
        // the dialog opened with, and that provider becomes the new default.
        store.SetKey(result.Provider, result.ApiKey);
        DefaultProvider = result.Provider;
      }
      catch (Exception ex)
      {
        MessageBox.Show(
          "Your API key was validated but could not be stored:\n" + ex.Message +
          "\n\nThe key will work for this session only but you will need to sign in again next time.",
          "Keychain Storage Failure", MessageBoxType.Warning);
      }

      // Runs even if storing failed, so the key still works for this session.
      try
      {
        this.Backend = CreateBackend(result.Provider, result.ApiKey);
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Called by the back-end after every successful generation with the
    /// complete request body and the machine response, in that order.
    /// Each pair is titled with the active provider's display name and the
    /// local time of the exchange:
    ///
    ///     =========== From User To <Provider> At <local> ===========
    ///     <the request JSON, with the system instruction prompt omitted>
    ///
    ///     =========== From <Provider> to User At <local> ===========
    ///     <the machine response>
    ///
    /// Pairs are appended in order starting from an empty Transcript;
    /// later runs simply continue the transcript.
    /// </summary>
    private void AppendRequestResponseToTranscript(string requestJson, string responseBody)
    {
      // The label comes from the persisted default provider rather than from the back-end that
      // made the call. The same timestamp heads both halves of the pair.
      string name = AiProviderInfo.DisplayName(DefaultProvider);
      string when = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

      var sb = new StringBuilder(this.Transcript);
      if (sb.Length > 0) sb.AppendLine();

      sb.Append("=========== From User To ");
      sb.Append(name);
      sb.Append(" At ");
      sb.Append(when);
      sb.AppendLine(" ===========");
      sb.AppendLine(RedactSystemPrompt(requestJson) ?? string.Empty);
      sb.AppendLine();

      sb.Append("=========== From ");
      sb.Append(name);
      sb.Append(" to User At ");
      sb.Append(when);
      sb.AppendLine(" ===========");
      sb.AppendLine(responseBody ?? string.Empty);

      // Transcript is not written by Store, so after a file is reopened it starts empty and the
      // history button stays disabled until the next run.
      this.Transcript = sb.ToString();
    }

    /// <summary>
    /// Removes the system instruction prompt from a request JSON before
    /// it goes into the transcript.
    ///
    /// The system instruction prompt is a fixed block of instructions
    /// that is sent along with every exchange, so it's redundant and
    /// ridiculously large for a conversation that's meant to be readable.
    /// Its JSON-escaped form is replaced with a "[system prompt omitted]"
    /// marker wherever it appears in the JSON. If no system prompt is
    /// available, the request JSON is returned untouched.
    /// </summary>
    private static string RedactSystemPrompt(string requestJson)
    {
      if (string.IsNullOrEmpty(requestJson)) return requestJson;
      var prompt = SystemPrompt;
      if (string.IsNullOrEmpty(prompt)) return requestJson;

      // JsonConvert.ToString returns the prompt as a quoted JSON string literal. The quotes are
      // stripped below so the escaped text can match where it sits inside the request body.
      var escaped = JsonConvert.ToString(prompt);
      if (escaped.Length < 2) return requestJson;
      var escapedInner = escaped.Substring(1, escaped.Length - 2);
      return requestJson.Replace(escapedInner, "[system prompt omitted]");
    }

    /// <summary>
    /// Loaded once on first use and shared by all instances. A missing or unreadable resource gives
    /// an empty prompt, and in that case redaction is skipped.
    /// </summary>
    private static readonly Lazy<string> _systemPrompt = new Lazy<string>(LoadSystemPrompt);

    private static string SystemPrompt => _systemPrompt.Value;

    private static string LoadSystemPrompt()
    {
      try
      {
        var uri = Folders.TryFindResourceUri(null, "AiSystemPrompt.txt");
        if (string.IsNullOrEmpty(uri)) return string.Empty;
        return Folders.GetResourceAsString(null, uri) ?? string.Empty;
      }
      catch
      {
        return string.Empty;
      }
    }

    #endregion Backend mgmt

    #region Compilation + live state restore

    /// <summary>
    /// Compiles the given source, returning the instantiated component logic
    /// on success. On failure every code diagnostic is returned so the caller
    /// can both record them and feed them back to the Large Language Model.
    /// Returns null if no concrete AiComponentLogic subclass is produced by the source.
    /// </summary>
    private static AiComponentLogic TryCompileAndInstantiate(string source,
      out CodeCompiler compiler,
      out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors,
      out string shapeProblem, out Exception constructorException)
    {
      compiler = null;
      warnings = Array.Empty<CodeDiagnostic>();
      errors = Array.Empty<CodeDiagnostic>();
      shapeProblem = null;
      constructorException = null;

      if (string.IsNullOrWhiteSpace(source)) return null;

      System.Reflection.Assembly assembly;
      try
      {
        // Each compile gets a uniquely named assembly, so repeated compiles in one session don't
        // collide by name.
        compiler = new CodeCompiler("AiComponentLogic_" + Guid.NewGuid().ToString("N"));
        assembly = compiler.CompileCSharpCode(source, out warnings, out errors);
      }
      catch
      {
        return null;
      }

      if (errors.Length > 0 || assembly is null) return null;

      // shapeProblem is only set on this path. Callers check it before constructorException.
      if (!TryFindLogicType(assembly, out var logicType, out shapeProblem)) return null;

      try
      {
        return (AiComponentLogic)Activator.CreateInstance(logicType);
      }
      catch (Exception ex)
      {
        constructorException = ex;
        return null;
      }
    }

    /// <summary>
    /// Self-heal the component on deserialisation. The AiComponent persists
    /// its source code but not the compiled AiComponentLogic (the logic is an
    /// instance of a type compiled in-session, which can't be serialised).
    /// This method, called from PreProcess, recompiles the source once and
    /// repopulates _logic if none is already present.
    /// </summary>
    private void EnsureLogicRestored()
    {
      // Lock-free fast path. The check is repeated inside the lock because another thread may have
      // installed logic in the meantime.
      if (_logic is not null) return;
      lock (this)
      {
        if (_logicRestoreAttempted) return;
        // Set before compiling, so a source that fails or throws is tried only once per source.
        // The SourceCode setter clears the flag when the source changes.
        _logicRestoreAttempted = true;
        if (_logic is not null) return;
        try
        {
          _logic = TryRestoreLogic(this.SourceCode);
        }
        catch (Exception ex)
        {
          Diagnostics.Logger.Add(ex, "AiComponent.EnsureLogicRestored");
        }
      }
    }

    /// <summary>
    /// Recompiles <see cref="SourceCode"/>, installs the resulting logic instance and
    /// re-shapes the input and output parameters to match it.
    /// </summary>
    internal void RebuildLogicAndReshapeParameters()
    {
      Logic = TryRestoreLogic(SourceCode);
    }

    /// <summary>
    /// Compiles and instantiates stored source only if it passes the same
    /// access-level check that generated source has to pass.
    /// </summary>
    private static AiComponentLogic TryRestoreLogic(string source)
    {
      if (string.IsNullOrWhiteSpace(source)) return null;
      try
      {
        // Stored source must pass the same access-level check as freshly generated source. If the
        // check itself throws, no logic is installed.
        if (AiAccessLevelChecker.Check(source).Length > 0) return null;
      }
      catch
      {
        return null;
      }
      return TryCompileAndInstantiate(source, out _, out _, out _, out _, out _);
    }

    #endregion Compilation + live state restore

    #region Live state

    public string UserPrompt { get; private set; }

    /// <summary>
    /// The C# source of the component logic, or null if the component is still waiting on user
    /// input. Persisted to the file so the logic can be recompiled on document open without
    /// re-running the model. The logic instance cannot be serialised because it is a compiled
    /// type from this session.
    /// </summary>
    public string SourceCode
    {
      get => _code;
      private set
      {
        // Empty text is stored as null so "no source" has a single representation, and Store then
        // writes no SourceCode item.
        if (string.IsNullOrEmpty(value)) value = null;
        if (string.Equals(value, _code)) return;
        _code = value;
        // When the source changes our live logic object (which was built from the previous source)
        // is no longer authoritative, so reset it and let the next solution recompile it.
        _logic = null;
        _logicRestoreAttempted = false;
      }
    }

    public Message LastInteractionMessage { get; private set; }

    private void MarkInactive(Message message)
    {
      // Passing null source clears SourceCode, so a failed or aborted run also drops any
      // previously stored source from the saved file.
      this.AssignInteractionState(this.UserPrompt, null, DefaultInfo, message);
      // Setting Logic to null empties the sockets through SyncParameters.
      this.Logic = null;
      this.Document?.Solution.DelayedExpire(this);
    }

    private void MarkActive(string source, AiComponentLogic instance, string behaviourSummary)
    {
      // An empty summary keeps the current info text instead of replacing it with nothing.
      string info = string.IsNullOrWhiteSpace(behaviourSummary) ? Nomen.Info : behaviourSummary;

      // The message is cleared so an earlier error or warning stops showing once the run succeeds.
      this.AssignInteractionState(this.UserPrompt, source, info, null);
      this.Logic = instance;
      this.Document?.Solution.DelayedExpire(this);
    }

    internal void AssignInteractionState(string userPrompt, string sourceCode, string info, Message message)
    {
      lock (this)
      {
        // The prompt is never left null, so later prompt edits and the prompt dialog can rely on a
        // string.
        this.UserPrompt = userPrompt ?? string.Empty;
        this.LastInteractionMessage = message;

        if (string.IsNullOrWhiteSpace(info)) info = DefaultInfo;
        ModifyNameAndInfo(null, info);

        // When the source is unchanged the live logic is kept, which is how prompt-only updates
        // avoid a recompile.
        if (!string.Equals(this.SourceCode, sourceCode, StringComparison.Ordinal))
        {
          this.SourceCode = sourceCode;
          _logic = null;
          _logicRestoreAttempted = false;
        }
      }
    }

    /// <summary>
    /// The currently-instantiated user logic. Null until conversation + compile succeed.
    /// Assigning synchronises the parameters with the logic's declared inputs and
    /// outputs and expires the component.
    /// </summary>
    public AiComponentLogic Logic
    {
      get => _logic;
      private set
      {
        _logic = value;
        // Order matters: the parameter list has to reflect the new logic before Expire()
        // schedules the solution.
        SyncParameters();
        this.Expire();
      }
    }

    #endregion Live state

    #region Editing

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);

      AppendPromptToInputPanel(panel);
      AppendBackendsToInputPanel(panel);
    }

    private void AppendPromptToInputPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Prompt"))
      {
        // Slightly taller than the default bar.
        var bar = panel.AddBar(false);
        bar.ElementHeight += 8;
        var editNomen = new Nomen("Edit Prompt", "Open the prompt dialog to view or change the prompt and re-run the conversation.");
        var historyNomen = new Nomen("Chat History", "Show the prompt and the most recently generated source for this component.");
        var sourceNomen = new Nomen("Source Code", "Show the most recently compiled C# source.");

        // All three buttons dismiss the panel when activated.
        bar.AddPushButton(AbstractIcon.FromName("EditPrompt"), editNomen, RunInteractive).CloseOnActivate = true;
        bar.AddSpacer();
        var historyButton = bar.AddPushButton(AbstractIcon.FromName("PromptHistory"), historyNomen, ShowConversationDialog);
        var sourceButton = bar.AddPushButton(AbstractIcon.FromName("AiSource"), sourceNomen, ShowSourceDialog);
        historyButton.CloseOnActivate = true;
        // Each button is disabled while there is nothing to show.
        historyButton.Enabled = !string.IsNullOrEmpty(this.Transcript);
        sourceButton.CloseOnActivate = true;
        sourceButton.Enabled = !string.IsNullOrEmpty(this.SourceCode);
      }

      panel.MoveCategoryBelow("Prompt", "State");
    }

    /// <summary>
    /// Shows the conversation transcript in a read-only window.
    /// </summary>
    private void ShowConversationDialog()
    {
      var text = string.IsNullOrEmpty(this.Transcript)
        ? "(no conversation yet -- double-click the component to start one)"
        : this.Transcript;
      ShowReadOnlyTextWindow("AI Conversation History", text, monospace: true);
    }

    private void ShowSourceDialog()
    {
      var text = string.IsNullOrEmpty(this.SourceCode)
        ? "(double-click the component to generate code)"
        : this.SourceCode;
      ShowReadOnlyTextWindow("AI Component Source Code", text, monospace: true);
    }

    private static void ShowReadOnlyTextWindow(string title, string content, bool monospace)
    {
      var textArea = new TextArea
      {
        ReadOnly = true,
        Text = content,
        Wrap = true,
      };
      // Monospace keeps source and JSON columns aligned.
      if (monospace) textArea.Font = StandardFonts.Mono();

      // A non-modal form so the user gets a real title bar with the
      // standard resize / move handles and can keep it open alongside Rhino.
      var form = new Form
      {
        Title = title,
        MinimumSize = new Size(720, 600),
        Padding = new Padding(8),
        Content = textArea,
      };
      // Non-modal with an owner, so the window stays open alongside the editor without blocking
      // it.
      form.Owner = Editor.ThisOrRhino;
      form.Show();
    }

    /// <summary>
    /// Panel-level radio group for the active backend. Each AiProvider in
    /// the enum gets its own toggle so the user can pick a provider
    /// directly. Toggles whose provider has no stored API key yet are still
    /// shown enabled -- their click handler falls back to PromptForKey, so
    /// the user can sign in without leaving Grasshopper.
    /// </summary>
    private void AppendBackendsToInputPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Account"))
      {
        // Reading Backend here may trigger the lazy key lookup.
        var current = this.Backend?.Provider;

        // Provider radio row, painted in the provider's own tint
        // (AiProviderInfo.DisplayTint) when its toggle is "on".
        var providerBar = panel.AddBar(true, 28);
        foreach (AiProvider provider in Enum.GetValues(typeof(AiProvider)))
        {
          var captured = provider;
          var name = AiProviderInfo.DisplayName(provider);
          var toggleIcon = AiProviderInfo.DisplayIcon(provider);
          var tint = AiProviderInfo.DisplayTint(provider);
          bool hasWorkingBackend = AiProviderInfo.IsImplemented(provider);
          var nomen = new Nomen(name, "Use " + name + " as the LLM for this component.", "Model", "Model");
          // Only the live back-end's provider shows as on. With no back-end, every toggle is off.
          bool state = current.HasValue && current.Value == provider;

          // Always allow the click; if no key is stored the dialog opens
          // automatically so the user can sign in inline.
          var toggle = providerBar.AddRadioToggle(toggleIcon, nomen, state,
            state_ => SwitchProvider(state_, captured), null);
          toggle.OnColour = tint;
        }

        // Account actions get their own bar so they read as separate,
        // secondary actions rather than more provider toggles.
        var accountBar = panel.AddBar(false);
        var consoleNomen = new Nomen("Console", "Open the web console used to manage API keys, usage, and billing.");
        var signInNomen = new Nomen("Key", "Sign in or replace the stored API key for the current model.");
        accountBar.AddPushButton(null, consoleNomen, () =>
        {
          try
          {
            // Without a back-end this uses the enum's default value. Failures to launch the
            // browser are ignored.
            var url = AiProviderInfo.ConsoleUrl(this.Backend?.Provider ?? default(AiProvider));
            System.Diagnostics.Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
          }
          catch { }
        });
        accountBar.AddPushButton(null, signInNomen, () =>
        {
          PromptForKey(this.Backend?.Provider ?? default(AiProvider));
        }).CloseOnActivate = true;
      }

      panel.MoveCategoryBelow("Account", "Prompt");
    }

    /// <summary>
    /// Handler for the per-provider backend radio toggles. Records the
    /// chosen provider as the new default provider and, if there's a key
    /// stored for it, swaps the live back-end in. If no key is stored
    /// the back-end is reset to null and the user is prompted for a key on the spot.
    /// </summary>
    private void SwitchProvider(bool state, AiProvider provider)
    {
      // Radio toggles also report deselection. Only the newly selected toggle acts.
      if (!state) return;

      // The default is persisted before the key check, so it changes even if the user then cancels
      // the key dialog.
      DefaultProvider = provider;
      var store = AiKeyStore.Create();
      var key = store.TryGetKey(provider);
      if (string.IsNullOrWhiteSpace(key))
      {
        // Cleared explicitly so the previous provider's back-end is not kept while the new one has
        // no key.
        this.Backend = null;
        PromptForKey(provider);
        return;
      }
      this.Backend = CreateBackend(provider, key);
    }

    /// <summary>
    /// Shows the account dialog pinned to the given provider and,
    /// on cancel, returns silently. On Sign-In, persists the key for
    /// the chosen provider and swaps it into the live back-end.
    /// </summary>
    private void PromptForKey(AiProvider provider)
    {
      var dialog = new AiAccountDialog(provider);
      var result = dialog.ShowModal(Editor.ThisOrRhino);
      if (result == null) return;

      try
      {
        AiKeyStore.Create().SetKey(result.Provider, result.ApiKey);
        DefaultProvider = result.Provider;
      }
      catch (Exception ex)
      {
        MessageBox.Show("Could not store key: " + ex.Message, "AI -- save failed", MessageBoxType.Warning);
      }

      // Runs even when storing the key failed, and unlike the lazy path it is not wrapped, so an
      // unrecognised provider throws here.
      this.Backend = CreateBackend(result.Provider, result.ApiKey);
    }

    #endregion Editing

    #region Parameter maintenance

    /// <summary>
    /// Syncs this component's parameters to the logic's declared input and output
    /// parameters while preserving any object whose (type, name) pair is
    /// unchanged, so a user's settings on such a parameter survive a source
    /// regeneration.
    ///
    /// Implementation sequence:
    ///   1. Ask the logic for its parameters and merge in surviving old instances.
    ///   2. Derive a deterministic ID for every parameter from (side, type, index, name).
    ///   3. Apply default values to the inputs.
    ///   4. Remove, reorder and insert sockets so the component matches the target lists.
    /// </summary>
    private void SyncParameters()
    {
      var oldInputs = this.Parameters.Inputs.ToArray();
      var oldOutputs = this.Parameters.Outputs.ToArray();
      // With no logic both arrays are empty, and the sync below removes every socket.
      var newInputs = Logic?.CreateInputParameters() ?? Array.Empty<IParameter>();
      var newOutputs = Logic?.CreateOutputParameters() ?? Array.Empty<IParameter>();

      // Matching (type, name) old instances replace the new ones, falling
      // back to same-position instances of the same type.
      MatchByNameThenIndex(newInputs, oldInputs);
      MatchByNameThenIndex(newOutputs, oldOutputs);

      // IDs are derived after the merge and before the sockets are placed.
      for (int i = 0; i < newInputs.Length; i++)
        newInputs[i].InstanceId = DeriveParameterId(newInputs[i], Side.Input, i);
      for (int i = 0; i < newOutputs.Length; i++)
        newOutputs[i].InstanceId = DeriveParameterId(newOutputs[i], Side.Output, i);

      // Apply [DefaultValue] / surface default.
      for (int i = 0; i < newInputs.Length; i++)
        AiDefaultValues.TryAssign(newInputs[i]);

      ApplyInputChanges(newInputs);
      ApplyOutputChanges(newOutputs);
    }

    /// <summary>
    /// Derives a deterministic per-parameter ID from the component's instance
    /// ID, the parameter's type ID, its name, info and user name, its side
    /// and its position. Identical re-builds of the same source then yield
    /// the same ID, and an edit that changes the name or type produces a
    /// different one.
    /// </summary>
    private Guid DeriveParameterId(IParameter parameter, Side side, int index)
    {
      var typeId = GrasshopperIO.IO.GetIoId(parameter.GetType(), false);
      var nomen = parameter.Nomen;
      // The component's own InstanceId is part of the key, so two copies of one component built
      // from the same source still get distinct parameter IDs. The side marker keeps input 0 and
      // output 0 apart even when type and names coincide.
      var canonical = InstanceId.ToString("N") +
                      typeId.ToString("N") +
                      (nomen?.Name ?? string.Empty) +
                      (nomen?.Info ?? string.Empty) +
                      (parameter.UserName ?? string.Empty) +
                      (side == Side.Input ? "i" : "o") +
                      index.ToString();
      return Translation.Hash(canonical);
    }

    /// <summary>
    /// Replaces each new parameter with the old one whenever the (type, name)
    /// pair matches, with old-wins semantics (the previous compile-run's
    /// parameters and their settings are preserved). Two passes:
    ///
    ///   1. For each new parameter, scan unclaimed old parameters for an exact
    ///      (type, name) match. This survives source regenerations that move
    ///      parameter declarations around within the same logic body.
    ///   2. For positional fallback, any still-unclaimed new parameter at
    ///      index i may be handed the unclaimed old parameter at index i, again
    ///      only if types match. This covers the "parameter renamed in place" case.
    ///
    /// Replacement mutates the <c>newParams</c> array in place so subsequent
    /// passes (<c>ApplyInputChanges</c> / <c>ApplyOutputChanges</c>) only see
    /// the merged instances.
    /// </summary>
    private static void MatchByNameThenIndex(IParameter[] newParams, IParameter[] oldParams)
    {
      // The claim flags ensure each old instance is handed out at most once, even when several new
      // parameters share a type and name.
      var claimedOld = new bool[oldParams.Length];
      var claimedNew = new bool[newParams.Length];

      // Pass 1: exact (type, name) matches, wherever they sit.
      for (int n = 0; n < newParams.Length; n++)
      {
        for (int o = 0; o < oldParams.Length; o++)
        {
          if (claimedOld[o]) continue;
          if (newParams[n].GetType() != oldParams[o].GetType()) continue;
          // Names compare case-insensitively, so "Radius" and "radius" count as the same
          // parameter.
          if (!string.Equals(newParams[n].Nomen.Name, oldParams[o].Nomen.Name, StringComparison.OrdinalIgnoreCase))
            continue;
          newParams[n] = oldParams[o];
          claimedNew[n] = true;
          claimedOld[o] = true;
          break;
        }
      }

      // Pass 2: positional fallback for same-index-different-name (edit in place).
      for (int i = 0; i < newParams.Length && i < oldParams.Length; i++)
      {
        // Only pairs old and new at the same index, and only when neither side was claimed in pass
        // 1. A renamed parameter whose position also moved is therefore treated as new.
        if (claimedNew[i] || claimedOld[i]) continue;
        if (newParams[i].GetType() != oldParams[i].GetType()) continue;
        newParams[i] = oldParams[i];
        claimedNew[i] = true;
        claimedOld[i] = true;
      }
    }

    /// <summary>
    /// Arranges the inputs so that the kept instances (same reference, not
    /// a new clone) stay on the component while new instances are inserted
    /// at their target positions and instances no longer wanted are removed.
    /// </summary>
    private void ApplyInputChanges(IParameter[] newInputs)
    {
      int IndexOf(IParameter p)
      {
        for (int i = 0; i < newInputs.Length; i++)
          if (ReferenceEquals(newInputs[i], p)) return i;
        return -1;
      }

      // Walks backwards so removing a socket doesn't shift the indices still to be visited.
      for (int i = this.Parameters.InputCount - 1; i >= 0; i--)
      {
        if (IndexOf(this.Parameters.Input(i)) < 0)
          this.Parameters.RemoveInput(i);
      }

      // Sort key is 1000 × target index + current position, so kept sockets end up in target order
      // and ties keep their current order. For example, sockets at positions 0 and 1 with targets
      // 2 and 0 get keys 2000 and 1, so the socket at position 1 moves first.
      if (this.Parameters.InputCount > 1)
      {
        var fromIndices = new int[this.Parameters.InputCount];
        for (int i = 0; i < fromIndices.Length; i++)
          fromIndices[i] = 1000 * IndexOf(this.Parameters.Input(i)) + i;
        this.Parameters.SortInputs(fromIndices);
      }

      // After removal and sorting, the kept sockets sit in target order. This walk inserts each
      // new instance wherever the slot holds a different reference, so every kept socket is
      // reached at its target index.
      int slot = 0;
      for (int i = 0; i < newInputs.Length; i++)
      {
        if (slot == this.Parameters.InputCount)
          this.Parameters.AddInput(newInputs[i], slot);
        else if (!ReferenceEquals(this.Parameters.Input(slot), newInputs[i]))
          this.Parameters.AddInput(newInputs[i], slot);
        slot++;
      }
    }

    /// <summary>
    /// Symmetric to <see cref="ApplyInputChanges"/>. Keeps existing
    /// instances when their (type, name) survived the merge, removes
    /// instances no longer wanted, sorts the rest and inserts the new ones.
    /// </summary>
    private void ApplyOutputChanges(IParameter[] newOutputs)
    {
      int IndexOf(IParameter p)
      {
        for (int i = 0; i < newOutputs.Length; i++)
          if (ReferenceEquals(newOutputs[i], p)) return i;
        return -1;
      }

      for (int i = this.Parameters.OutputCount - 1; i >= 0; i--)
      {
        if (IndexOf(this.Parameters.Output(i)) < 0)
          this.Parameters.RemoveOutput(i);
      }

      // Same keying as the inputs: 1000 × target index + current position.
      if (this.Parameters.OutputCount > 1)
      {
        var fromIndices = new int[this.Parameters.OutputCount];
        for (int i = 0; i < fromIndices.Length; i++)
          fromIndices[i] = 1000 * IndexOf(this.Parameters.Output(i)) + i;
        this.Parameters.SortOutputs(fromIndices);
      }

      // Same slot walk as for the inputs. It relies on the kept outputs already being sorted into
      // target order.
      int slot = 0;
      for (int i = 0; i < newOutputs.Length; i++)
      {
        if (slot == this.Parameters.OutputCount)
          this.Parameters.AddOutput(newOutputs[i], slot);
        else if (!ReferenceEquals(this.Parameters.Output(slot), newOutputs[i]))
          this.Parameters.AddOutput(newOutputs[i], slot);
        slot++;
      }
    }

    public override bool DisplayCapable => true;

    #endregion Parameter maintenance

    #region Solving

    protected override void PreProcess(Doc.Solution solution)
    {
      // Recompiles stored source before the first solve after loading. Later solves return at
      // once.
      EnsureLogicRestored();
    }

    protected override void Process(IDataAccess access)
    {
      // The last interaction message is shown even when there is no logic to run.
      if (this.LastInteractionMessage != null) access.AddMessage(LastInteractionMessage);
      this.Logic?.Execute(access);
    }

    /// <summary>
    /// Public entry point for the full conversation. Opens the prompt dialog, then drives the
    /// ask/reply loop until the user aborts, the model abandons, the component compiles code,
    /// or a safety budget is exhausted.
    /// </summary>
    public async void RunInteractive()
    {
      try
      {
        // A back-end must exist before the prompt dialog opens. Cancelling the sign-in ends the
        // run with nothing changed.
        if (this.Backend is null)
        {
          if (!TryEstablishBackend()) return;
        }

        var promptDialog = new AiPromptDialog(this.UserPrompt ?? string.Empty, this.Statistics);
        var result = promptDialog.ShowModal(Editor.ThisOrRhino);
        if (string.IsNullOrWhiteSpace(result)) return;

        // Recorded before the new prompt is assigned, so the undo action is built from the state
        // the component had before this run.
        AddUndoRecord(new VerbNoun("Run", "AI Component"), new AiComponentStateAction(this));
        // Only the prompt changes here. Source, info and message are passed through unchanged, so
        // the current logic stays live while the model works.
        this.AssignInteractionState(result, this.SourceCode, Nomen.Info, this.LastInteractionMessage);

        var cancellation = this.Statistics.BeginRun(out var runId);
        // This method is async void, so every exception has to be caught here. The handler below
        // turns anything unexpected into a failed, inactive component.
        await RunConversationAsync(result, runId, cancellation);
      }
      catch (Exception ex)
      {
        this.Statistics.State = InteractionState.Failed;
        MarkInactive(Message.Error("AI generation failed.", $"An unhandled error escaped the conversation loop. Undo to restore the previous component state if there was one, or double-click to try again.{Environment.NewLine}{Environment.NewLine}{ex.GetType().Name}: {ex.Message}"));
        MessageBox.Show($"AI conversation failed: {ex.Message}", "Error", MessageBoxType.Error);
      }
    }

    /// <summary>
    /// Drives the tool-request loop. See AiSystemPrompt.txt for the upstream contract.
    /// </summary>
    private async Task RunConversationAsync(string userPrompt, SolutionId runId, CancellationToken cancellation)
    {
      try
      {
        var history = new System.Collections.Generic.List<AiMessage>
        {
          AiMessage.System(SystemPrompt),
          AiMessage.User(userPrompt),
        };

        var backend = this.Backend;
        // Every successful exchange from this point on is appended to Transcript.
        if (backend is not null) backend.TranscriptCallback = AppendRequestResponseToTranscript;

        // Budgets. Clarifications, compile failures, symbol lookups,
        // example lookups, misbehaviours.
        int clarifications = 0;
        int compileFailures = 0;
        int symbolLookups = 0;
        int exampleLookups = 0;
        int misbehaviours = 0;

        while (true)
        {
          // Cancellation ends the run through the OperationCanceledException handler, without
          // MarkInactive, so the component keeps its previous logic.
          cancellation.ThrowIfCancellationRequested();

          // --- Budget checks ---------------------------------------------
          if (clarifications >= ClarificationBudget)
          {
            this.Statistics.State = InteractionState.AbortedMessageBudget;

            MarkInactive(Message.Error("AI Budget Exceeded",
              "The model asked too many clarification questions ("
                + ClarificationBudget + ") without producing working code. Try a more specific prompt so the model doesn't need to ask."));
            return;
          }

          if (compileFailures >= CompileFailureBudget)
          {
            this.Statistics.State = InteractionState.AbortedMessageBudget;
            MarkInactive(Message.Error("AI Budget Exceeded",
              "The model submitted code that failed to compile "
                + CompileFailureBudget + " times without ever landing a "
                + "working build. The component is likely beyond "
                + "the model's current capability; try a simpler prompt "
                + "or a stronger model."));
            return;
          }

          if (symbolLookups >= SymbolLookupBudget)
          {
            this.Statistics.State = InteractionState.AbortedDocsBudget;
            MarkInactive(Message.Error("AI Budget Exceeded",
              "The model used up its symbol-lookup budget (" + SymbolLookupBudget + " queries) without producing working code. It probably got stuck searching for symbols that aren't there. Try rewording the prompt with terms closer to the actual SDK."));
            return;
          }

          if (exampleLookups >= ExampleLookupBudget)
          {
            this.Statistics.State = InteractionState.AbortedDocsBudget;
            MarkInactive(Message.Error("AI Budget Exceeded",
              "The model used up its example-lookup budget (" + ExampleLookupBudget + " queries) without producing working code."));
            return;
          }

          if (misbehaviours >= MisbehaviourBudget)
          {
            this.Statistics.State = InteractionState.AbortedMessageBudget;
            MarkInactive(Message.Error("AI Budget Exceeded",
              "The model went off-script too many times ("
                + MisbehaviourBudget + " plain-text responses or unknown tool calls). It's likely either misconfigured or unable to follow the tool protocol."));
            return;
          }

          // --- Ask the model ---------------------------------------------
          this.Statistics.State = InteractionState.CallingModel;
          this.Statistics.ModelCalls++;

          AiBackendResponse response = await backend.Generate(history.ToArray(), AiTools.All, cancellation);
          // A null response is reported as aborted rather than failed, and it still clears the
          // component.
          if (response is null)
          {
            this.Statistics.State = InteractionState.AbortedByUser;

            MarkInactive(Message.Warning("AI Process Aborted", "The AI Model failed to respond. Could be a connection issue, a server outage, or maybe you're out of tokens?"));
            return;
          }

          // Parallel calls past the first aren't run by the agent loop;
          // one tool call per turn is the contract. Count the overflow
          // against the symbol budget so a model spamming parallel
          // calls still hits SymbolLookupBudget.
          if (response.IgnoredParallelToolCalls > 0)
          {
            // Ignored parallel calls are charged to the symbol budget whatever tool they named.
            symbolLookups += response.IgnoredParallelToolCalls;
            this.Statistics.SymbolLookups += response.IgnoredParallelToolCalls;
          }

          // --- Handle the model's reply ----------------------------------
          if (response.ToolCall is null)
          {
            misbehaviours++;
            this.Statistics.PlainTextRetries++;
            // Preserve any assistant content from this turn in the history.
            history.Add(AiMessage.Assistant(response.Text ?? string.Empty, response.ReasoningContent));
            history.Add(AiMessage.User("Please respond by calling one of the provided tools, not as free text."));
            continue;
          }

          var call = response.ToolCall;

          // Dispatch by tool name. History entries are appended per branch
          // so each path controls its own assistant-side bookkeeping.
          if (call.Name == "Description")
          {
            // Charged before parsing, so malformed lookups also use up the budget.
            symbolLookups++;
            this.Statistics.State = InteractionState.LookingUpDocs;
            this.Statistics.SymbolLookups++;
            history.Add(AiMessage.AssistantToolCall(call, response.ReasoningContent));
            if (!TryParseDescription(call.ArgumentsJson, out var query))
            {
              history.Add(AiMessage.ToolResult(call,
                "LookupSymbol arguments were malformed. Provide { query: string }."));
            }
            else
            {
              // At most five hits are returned per query.
              var hits = this.Docs.LookupSymbol(query, 5);
              history.Add(AiMessage.ToolResult(call, FormatLookupResults(query, hits)));
            }
          }
          else if (call.Name == "Explanation")
          {
            exampleLookups++;
            this.Statistics.State = InteractionState.LookingUpExample;
            this.Statistics.ExampleLookups++;
            history.Add(AiMessage.AssistantToolCall(call, response.ReasoningContent));
            if (!TryParseExplanation(call.ArgumentsJson, out var topic))
            {
              history.Add(AiMessage.ToolResult(call,
                "GetExample arguments were malformed. Provide { topic: string }."));
            }
            else
            {
              var example = this.Docs.GetExample(topic);
              history.Add(AiMessage.ToolResult(call,
                string.IsNullOrEmpty(example)
                  ? "No example registered for topic '" + topic + "'. Try LookupSymbol instead, or proceed with what you know."
                  : example));
            }
          }
          else if (call.Name == "Clarification")
          {
            // Charged before parsing, so a malformed clarification also counts towards the three
            // allowed.
            clarifications++;
            if (!TryParseClarification(call.ArgumentsJson, out var question, out var options, out var allowMultiple))
            {
              history.Add(AiMessage.AssistantToolCall(call, response.ReasoningContent));
              // On malformed arguments the tool call gets no ToolResult; a plain user message
              // follows it instead.
              history.Add(AiMessage.User("The arguments for AskUser were malformed. Try again with valid JSON matching the schema."));
            }
            else
            {
              this.Statistics.State = InteractionState.AwaitingClarification;
              this.Statistics.Clarifications++;
              var dialog = new AiClarificationDialog(question, options, allowMultiple);
              var answer = dialog.ShowModal(Editor.ThisOrRhino);
              // Dismissing the dialog aborts the whole run and clears the component.
              if (answer is null)
              {
                this.Statistics.State = InteractionState.AbortedByUser;
                MarkInactive(Message.Warning("AI Process Cancelled", "User dismissed the clarification dialog. The process has been aborted."));
                return;
              }
              // The question and answer are folded into the stored prompt, so they are included
              // when the prompt dialog is reopened.
              this.AssignInteractionState(AppendClarificationToPrompt(this.UserPrompt, question, answer), this.SourceCode, Nomen.Info, this.LastInteractionMessage);
              history.Add(AiMessage.AssistantToolCall(call, response.ReasoningContent));
              history.Add(AiMessage.ToolResult(call, answer));
            }
          }
          else if (call.Name == "Abandonment")
          {
            history.Add(AiMessage.AssistantToolCall(call, response.ReasoningContent));
            if (!TryParseAbandonment(call.ArgumentsJson, out var reason))
            {
              // Malformed abandonment counts as misbehaviour, not as abandonment, and the model
              // may carry on.
              misbehaviours++;
              this.Statistics.UnknownToolRetries++;
              history.Add(AiMessage.ToolResult(call,
                "Abandonment arguments were malformed. Provide { reason: string } or call a different tool."));
              continue;
            }
            this.Statistics.State = InteractionState.AbortedByModel;

            MarkInactive(Message.Warning("AI Process Abandoned", "The model gave up on this request. Reason: " + reason));
            return;
          }
          else if (call.Name == "Compilation")
          {
            history.Add(AiMessage.AssistantToolCall(call, response.ReasoningContent));

            if (!TryParseCompilation(call.ArgumentsJson, out var source, out var behaviourSummary))
            {
              // Malformed arguments. Give the model a chance to try again.
              compileFailures++;
              this.Statistics.CompilationAttempts++; this.Statistics.CompileFailures++;
              history.Add(AiMessage.ToolResult(call,
                "Arguments JSON was malformed. Resubmit with valid JSON matching the schema."));
              continue;
            }

            this.Statistics.State = InteractionState.Compiling;
            this.Statistics.CompilationAttempts++;

            // The source has to pass the access-level check before it is compiled
            // and instantiated; its diagnostics go back into the same repair loop as
            // ordinary compile errors.
            var accessDiagnostics = AiAccessLevelChecker.Check(source);
            if (accessDiagnostics.Length > 0)
            {
              compileFailures++;
              this.Statistics.CompileFailures++;
              history.Add(AiMessage.ToolResult(call, FormatCompileFeedback(source, accessDiagnostics, Array.Empty<CodeDiagnostic>())));
              continue;
            }

            var instance = TryCompileAndInstantiate(source,
              out var compiler, out var cilWarnings, out var cilErrors,
              out var shapeProblem, out var constructorException);

            if (cilErrors.Length > 0)
            {
              compileFailures++;
              this.Statistics.CompileFailures++;
              history.Add(AiMessage.ToolResult(call, FormatCompileFeedback(source, cilErrors, cilWarnings)));
              continue;
            }

            // Shape and constructor failures share the compile budget but are tallied separately
            // in Statistics.
            if (shapeProblem is not null)
            {
              compileFailures++;
              this.Statistics.ShapeFailures++;
              history.Add(AiMessage.ToolResult(call,
                "Compiled, but " + shapeProblem + ". Resubmit with exactly one concrete subclass of AiComponentLogic and a parameterless constructor."));
              continue;
            }
            if (constructorException is not null)
            {
              // Activator.CreateInstance wraps constructor exceptions, so the inner exception is
              // what the model is told about.
              var inner = constructorException.InnerException ?? constructorException;
              compileFailures++;
              this.Statistics.ConstructorFailures++;
              history.Add(AiMessage.ToolResult(call,
                "Compiled, but constructing an instance threw: " + inner.GetType().Name + ": " + inner.Message + ". Ensure the subclass has a parameterless constructor that doesn't throw."));
              continue;
            }

            // Static type checking of the source against the logic's input
            // parameters, reported as compile errors the model can repair.
            var syntaxTrees = compiler.GetCachedSyntaxTrees;
            var semanticModels = compiler.GetCachedSemanticModels;
            // Type checking only looks at the first cached syntax tree and semantic model. When
            // none are cached the check is skipped.
            if (syntaxTrees.Length > 0 && semanticModels.Length > 0)
            {
              var parameters = instance.CreateInputParameters() ?? Array.Empty<IParameter>();
              var typeDiagnostics = AiParameterTypeChecker.Check(syntaxTrees[0], semanticModels[0], parameters);
              if (typeDiagnostics.Length > 0)
              {
                compileFailures++;
                this.Statistics.CompileFailures++;
                history.Add(AiMessage.ToolResult(call, FormatCompileFeedback(source, typeDiagnostics, cilWarnings)));
                continue;
              }
            }

            // Success. Install the logic and record the summary as info for the UI.
            MarkActive(source, instance, behaviourSummary);
            this.Statistics.State = InteractionState.Done;
            return;
          }
          else
          {
            // Unknown tool
            misbehaviours++;
            this.Statistics.UnknownToolRetries++;
            // No reasoning content is attached to an unknown tool call.
            history.Add(AiMessage.AssistantToolCall(call, null));
            history.Add(AiMessage.User("Unknown tool '" + call.Name + "'. Use Clarification, Compilation, or Abandonment."));
            continue;
          }
        }
      }
      catch (OperationCanceledException) { return; }
      finally
      {
        this.Statistics.EndRun(runId);
      }
    }

    private static bool TryParseDescription(string json, out string query)
    {
      query = null;
      try
      {
        // Null input is parsed as empty text, which throws and so returns false. A missing key
        // yields a null query and fails the whitespace check.
        var obj = JObject.Parse(json ?? string.Empty);
        query = (string)obj["query"];
        return !string.IsNullOrWhiteSpace(query);
      }
      catch { return false; }
    }

    private static bool TryParseExplanation(string json, out string topic)
    {
      topic = null;
      try
      {
        var obj = JObject.Parse(json ?? string.Empty);
        topic = (string)obj["topic"];
        return !string.IsNullOrWhiteSpace(topic);
      }
      catch { return false; }
    }

    private static string FormatLookupResults(string query, AiDocHit[] hits)
    {
      // An empty hit list returns guidance text instead of an empty result, telling the model
      // which libraries this index does not cover.
      if (hits.Length == 0)
      {
        return "No Grasshopper2 SDK symbols matched '" + query + "'.\n\n"
          + "IMPORTANT: this tool ONLY indexes Grasshopper2 (Grasshopper2.* namespace). It does NOT cover "
          + "RhinoCommon (Rhino.Geometry.*, Rhino.*), System.*, Eto.*, or any other library. Do not search for "
          + "those here -- you already know them from training. Use them directly in your generated code.\n\n"
          + "If your query was a Grasshopper2 symbol and got no hits, that symbol probably does not exist; pick "
          + "a different approach. If your query was anything else (RhinoCommon, .NET BCL, etc.), STOP using "
          + "this tool for it and proceed to write the implementation using your training knowledge.";
      }

      var sb = new StringBuilder();
      sb.Append("Results for '").Append(query).Append("' (").Append(hits.Length).AppendLine(" hits):");
      sb.AppendLine();
      for (int i = 0; i < hits.Length; i++)
      {
        var hit = hits[i];
        // Hits are numbered from 1 in the order the docs back-end returned them.
        sb.Append(i + 1).Append(". ").AppendLine(hit.FullName);
        sb.Append("   ").AppendLine(hit.Signature);
        sb.Append("   ").AppendLine(hit.Summary);
        if (hit.Topics.Length > 0) sb.Append("   topics: ").AppendLine(string.Join(", ", hit.Topics));
        sb.AppendLine();
      }
      return sb.ToString();
    }

    /// <summary>
    /// Finds exactly one concrete type that descends from AiComponentLogic
    /// inside the compiled assembly. Zero matches and multiple matches are
    /// both reported as user-fixable problems so the conversation can prompt
    /// the model to regenerate rather than continuing past an ambiguous build.
    /// </summary>
    private static bool TryFindLogicType(System.Reflection.Assembly assembly, out Type logicType, out string problem)
    {
      logicType = null;
      problem = null;
      Type[] types;
      try
      {
        // GetTypes can throw when a type fails to load. That is reported as a shape problem the
        // model can act on.
        types = assembly.GetTypes()
          .Where(t => !t.IsAbstract && typeof(AiComponentLogic).IsAssignableFrom(t))
          .ToArray();
      }
      catch (Exception ex)
      {
        problem = "could not enumerate types in the compiled assembly: " + ex.Message;
        return false;
      }

      if (types.Length == 0)
      {
        problem = "no concrete subclass of " + nameof(AiComponentLogic) + " was found";
        return false;
      }
      // More than one candidate is rejected rather than one being picked, so the installed logic
      // is never chosen arbitrarily.
      if (types.Length > 1)
      {
        problem = "more than one concrete subclass of " + nameof(AiComponentLogic) + " was found (" + types.Length + "); define exactly one";
        return false;
      }

      logicType = types[0];
      return true;
    }

    /// <summary>
    /// Assembles the tool-result text that flows back to the model after a
    /// compile failure. Listing every diagnostic (rather than only the first)
    /// lets the model fix whole batches of related problems in a single
    /// resubmit rather than ping-ponging one error at a time.
    /// </summary>
    private static string FormatCompileFeedback(string source, CodeDiagnostic[] errors, CodeDiagnostic[] warnings)
    {
      var sb = new StringBuilder();
      sb.AppendLine("Compilation failed. Fix the issues and resubmit a corrected source via Compilation.");
      sb.AppendLine();
      sb.AppendLine($"=== Errors ({errors.Length}) ===");
      foreach (var d in errors)
        sb.AppendLine($"(line {d.Line + 1}, col {d.Column + 1}): {d.Description}");
      if (warnings.Length > 0)
      {
        sb.AppendLine();
        sb.AppendLine($"=== Warnings ({warnings.Length}) ===");
        foreach (var d in warnings)
          sb.AppendLine($"(line {d.Line + 1}, col {d.Column + 1}): {d.Description}");
      }
      sb.AppendLine();
      sb.AppendLine("=== Source you submitted ===");
      // The submitted source is echoed back so the model can match line numbers against what it
      // actually sent.
      sb.AppendLine(source);
      return sb.ToString();
    }

    private static string AppendClarificationToPrompt(string prompt, string question, string answer)
    {
      string q = (question ?? string.Empty).Trim();
      string a = (answer ?? string.Empty).Trim();
      // If either the question or the answer is blank, the prompt is returned unchanged.
      if (q.Length == 0 || a.Length == 0) return prompt ?? string.Empty;

      // Trailing whitespace on the prompt is trimmed before the blank line. "Draw a circle  " with
      // "Radius?" and "5" becomes "Draw a circle", a blank line, "Q: Radius?" and "A: 5".
      var sb = new StringBuilder(string.IsNullOrEmpty(prompt) ? string.Empty : prompt.TrimEnd());
      if (sb.Length > 0) sb.AppendLine().AppendLine();
      sb.Append("Q: ").AppendLine(q);
      sb.Append("A: ").Append(a);
      return sb.ToString();
    }

    private static bool TryParseClarification(string json, out string question, out string[] options, out bool allowMultiple)
    {
      question = null; options = Array.Empty<string>(); allowMultiple = false;
      try
      {
        var obj = JObject.Parse(json ?? string.Empty);
        question = (string)obj["question"];
        var opts = obj["options"];
        if (opts is not null) options = opts.ToObject<string[]>() ?? Array.Empty<string>();
        allowMultiple = (bool?)obj["allowMultiple"] ?? false;
        // A clarification with no options is rejected. allowMultiple defaults to false when
        // absent.
        return !string.IsNullOrWhiteSpace(question) && options.Length > 0;
      }
      catch { return false; }
    }

    private static bool TryParseAbandonment(string json, out string reason)
    {
      reason = null;
      try
      {
        var obj = JObject.Parse(json ?? string.Empty);
        reason = (string)obj["reason"];
        return !string.IsNullOrWhiteSpace(reason);
      }
      catch { return false; }
    }

    private static bool TryParseCompilation(string json, out string source, out string summary)
    {
      source = null;
      summary = null;
      try
      {
        var obj = JObject.Parse(json ?? string.Empty);
        source = (string)obj["source"];
        summary = (string)obj["behaviourSummary"];
        // Only source is required. A missing summary leaves null, and MarkActive then keeps the
        // current info.
        return !string.IsNullOrWhiteSpace(source);
      }
      catch { return false; }
    }

    #endregion Solving

    #region Component

    private AiComponentLogic _logic;

    #endregion Component
  }
}
