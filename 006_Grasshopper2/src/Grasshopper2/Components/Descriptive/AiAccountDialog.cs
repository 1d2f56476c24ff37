/*
 * Modal sign-in dialog that lets the user pick an AI provider and enter a new API key or reuse a
 * saved one. It checks the key with a live request before returning it. The provider bar's radio
 * toggles feed OnProviderToggled, which records the choice in _provider. RefreshUiForProvider then
 * clears the key field and enables controls according to whether the provider is implemented and
 * has a saved key. Connect takes the typed key, or the saved one if none is typed, sends a GET
 * through ValidateKey, and closes with an AiAccountResult only on a successful status. The dialog
 * reads and deletes saved keys but never writes one.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// "Sign in" dialog opened from the AI chat toolbar. Lets the user pick a provider
    /// (Anthropic / Google / OpenAI / DeepSeek), see where to create an account, paste
    /// an API key, and validate it.
    ///
    /// On Connect it returns an <see cref="AiAccountResult"/> holding the chosen provider
    /// and the validated key; Cancel returns null.
    /// </summary>
    internal sealed class AiAccountDialog : Dialog<AiAccountResult>
    {
        /// <summary>
        /// Created per dialog; in this class it is only read from and deleted from.
        /// </summary>
        private readonly IAiKeyStore _store;
        /// <summary>
        /// One toggle per provider, filled by BuildProviderBar.
        /// </summary>
        private readonly Dictionary<AiProvider, UI.Toolbar.RadioToggle> _toggles;
        /// <summary>
        /// Current selection; OnConnect compares it before and after its await to notice a switch
        /// made during validation.
        /// </summary>
        private AiProvider _provider;

        private readonly Label _explanation;
        private readonly Button _openConsole;
        private readonly Label _keyHint;
        private readonly PasswordBox _keyField;
        private readonly Button _clearStoredKey;
        private readonly Label _status;
        private readonly Button _connect;
        private readonly Button _cancel;

        /// <summary>
        /// initial decides which toggle starts on and which provider the first RefreshUiForProvider
        /// call configures.
        /// </summary>
        public AiAccountDialog(AiProvider initial)
        {
            _store = AiKeyStore.Create();
            _toggles = new Dictionary<AiProvider, UI.Toolbar.RadioToggle>();
            _provider = initial;

            Title = "AI Account";
            ClientSize = new Size(460, 420);
            MinimumSize = new Size(400, 360);
            Resizable = true;
            Padding = new Padding(16);

            var bar = BuildProviderBar();

            _explanation = new Label { Wrap = WrapMode.Word };
            _explanation.TextColor = Colors.Gray;

            _openConsole = new Button();
            _openConsole.Click += eOpen;

            _keyHint = new Label { Text = string.Empty };
            _keyHint.TextColor = Colors.Gray;
            _keyHint.Wrap = WrapMode.Word;

            _keyField = new PasswordBox();
            _clearStoredKey = new Button { Text = "Clear saved key" };
            _clearStoredKey.Click += eClearStored;

            _status = new Label { Text = string.Empty };
            _status.TextColor = Colors.Gray;
            _status.Wrap = WrapMode.Word;

            _connect = new Button();
            _connect.Click += eConnect;
            _cancel = new Button { Text = "Cancel" };
            _cancel.Click += eCancel;

            // Enter activates Connect and Escape activates Cancel.
            DefaultButton = _connect;
            AbortButton = _cancel;

            // The null first cell takes the spare width, pushing Cancel and Connect to the right.
            var buttonRow = new TableLayout
            {
                Spacing = new Size(8, 0),
                Rows =
                {
                    new TableRow(
                        null,
                        _cancel,
                        _connect),
                },
            };

            // The empty ScaleHeight row absorbs extra height, keeping the button row at the bottom
            // when resized.
            Content = new TableLayout
            {
                Spacing = new Size(8, 10),
                Rows =
                {
                    new TableRow(bar),
                    new TableRow(_explanation),
                    new TableRow(_openConsole),
                    new TableRow(new Label { Text = "API key:" }),
                    new TableRow(_keyHint),
                    new TableRow(_keyField),
                    new TableRow(_clearStoredKey),
                    new TableRow(_status),
                    new TableRow { ScaleHeight = true },
                    new TableRow(buttonRow),
                },
            };

            // Must run after every control exists, since it writes text and enabled state to all
            // of them.
            RefreshUiForProvider();
        }

        private UI.Toolbar.BarControl BuildProviderBar()
        {
            var bar = new UI.Toolbar.Bar { ElementHeight = 48 };
            bar.Style = bar.Style.WithoutCategories();
            foreach (AiProvider provider in System.Enum.GetValues(typeof(AiProvider)))
            {
                // Copy captured by the toggle callback so each toggle selects its own provider.
                var captured = provider;
                var nomen = new UI.Nomen(
                    AiProviderInfo.DisplayName(provider),
                    $"Configure {AiProviderInfo.DisplayName(provider)} as the LLM provider.",
                    "Model", "Model");
                // The callback runs on every state change; only the toggle that turns on selects a
                // provider, so the one turning off is ignored.
                var toggle = bar.AddRadioToggle(
                    AiProviderInfo.DisplayIcon(provider),
                    nomen,
                    provider == _provider,
                    (state) => { if (state) OnProviderToggled(captured); });
                toggle.OnColour = AiProviderInfo.DisplayTint(provider);
                _toggles[provider] = toggle;
            }

            return new UI.Toolbar.BarControl(bar);
        }

        private void OnProviderToggled(AiProvider provider)
        {
            // Re-selecting the current provider returns early, so a key already typed is not
            // cleared.
            if (_provider == provider)
            {
                return;
            }
            _provider = provider;
            RefreshUiForProvider();
        }

        private void RefreshUiForProvider()
        {
            var name = AiProviderInfo.DisplayName(_provider);
            _explanation.Text = AiProviderInfo.SignInExplanation(_provider);
            _openConsole.Text = $"Open {name}";

            // Each refresh discards the typed key, so a key entered for one provider is not sent
            // to another.
            _keyField.Text = string.Empty;

            // Unimplemented providers show a notice and disable key entry and Connect, but the
            // console button stays usable.
            if (!AiProviderInfo.IsImplemented(_provider))
            {
                _keyHint.Text = $"Support for {name} is coming soon. You can already create an account so a key is ready when it ships.";
                _keyField.Enabled = false;
                _clearStoredKey.Enabled = false;
                _connect.Enabled = false;
                _connect.Text = "Connect";
                SetStatus(string.Empty, error: false);
                return;
            }

            // The saved-key state drives the hint, the clear button and the Connect label.
            var hasStored = HasStoredKey(_provider);
            _keyHint.Text = hasStored
                ? $"A key is already saved for {name}. Press Connect to use it, or type a new key to replace it."
                : "Paste your API key below.";
            _keyField.Enabled = true;
            _clearStoredKey.Enabled = hasStored;
            _connect.Enabled = true;
            _connect.Text = hasStored ? "Connect with saved key" : "Connect";
            SetStatus(string.Empty, error: false);
        }

        private bool HasStoredKey(AiProvider provider)
        {
            // Any store error counts as no saved key, so refreshing the UI cannot throw.
            try { return !string.IsNullOrWhiteSpace(_store.TryGetKey(provider)); }
            catch (System.Exception) { return false; }
        }

        private void OnClearStoredKey()
        {
            try { _store.DeleteKey(_provider); }
            catch (System.Exception exc)
            {
                SetStatus($"Could not clear saved key: {exc.Message}", error: true);
                return;
            }
            // RefreshUiForProvider resets the status to empty, so the success message must be set
            // after it.
            RefreshUiForProvider();
            SetStatus("Saved key cleared. Paste a new key and press Connect.", error: false);
        }

        private async System.Threading.Tasks.Task OnConnect()
        {
            // A typed key wins over a saved one; whitespace-only input counts as empty and falls
            // back to the store.
            var typedKey = _keyField.Text?.Trim() ?? string.Empty;
            string keyToUse;
            if (typedKey.Length > 0)
            {
                keyToUse = typedKey;
            }
            else
            {
                string stored;
                try { stored = _store.TryGetKey(_provider); }
                catch (System.Exception exc)
                {
                    SetStatus($"Could not read saved key: {exc.Message}", error: true);
                    return;
                }
                if (string.IsNullOrWhiteSpace(stored))
                {
                    SetStatus("Paste your API key first.", error: true);
                    return;
                }
                keyToUse = stored;
            }

            SetStatus("Validating...", error: false);
            // Connect and Cancel are disabled while the request runs, but the provider toggles
            // stay live, which is why the provider is re-checked after the await.
            _connect.Enabled = false;
            _cancel.Enabled = false;

            // Snapshot of the provider the key is being validated for.
            var provider = _provider;
            var (ok, message) = await ValidateKey(provider, keyToUse);
            _cancel.Enabled = true;
            if (_provider != provider)
            {
                // The provider changed during the request; its own UI state already applies.
                return;
            }
            // Connect is re-enabled only when the provider is unchanged; otherwise
            // RefreshUiForProvider has already set it for the new one.
            _connect.Enabled = true;

            if (!ok)
            {
                SetStatus(message, error: true);
                return;
            }

            // The validated key goes back in the result; it is not saved by this dialog.
            Close(new AiAccountResult(_provider, keyToUse));
        }

        private void SetStatus(string text, bool error)
        {
            _status.Text = text;
            _status.TextColor = error ? Colors.OrangeRed : Colors.Gray;
        }

        private static async System.Threading.Tasks.Task<(bool Ok, string Message)> ValidateKey(AiProvider provider, string key)
        {
            try
            {
                // A timeout after 15 seconds surfaces as an exception and is caught below as a
                // network failure.
                using var http = new System.Net.Http.HttpClient { Timeout = System.TimeSpan.FromSeconds(15) };
                using var request = provider switch
                {
                    AiProvider.Anthropic => BuildAnthropicValidation(key),
                    AiProvider.Google => BuildGoogleValidation(key),
                    AiProvider.OpenAi => BuildOpenAiValidation(key),
                    AiProvider.DeepSeek => BuildDeepSeekValidation(key),
                    _ => null,
                };
                // Any provider not listed in the switch gets an explanatory failure instead of a
                // request.
                if (request == null)
                {
                    return (false, $"{AiProviderInfo.DisplayName(provider)} key validation is not implemented yet.");
                }

                using var resp = await http.SendAsync(request);
                // Any 2xx status counts as a valid key.
                if (resp.IsSuccessStatusCode)
                {
                    return (true, string.Empty);
                }
                // 401 and 403 are reported as a rejected key; every other status is reported as a
                // possibly transient failure.
                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized
                 || resp.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    return (false, $"The provider rejected the key ({(int)resp.StatusCode}). Double-check it's the correct value.");
                }
                return (false, $"Provider returned {(int)resp.StatusCode} {resp.ReasonPhrase}. Try again or check your network.");
            }
            catch (System.Exception exc)
            {
                // Network errors, timeouts and header values refused by Headers.Add all end here,
                // so ValidateKey returns a message instead of throwing.
                return (false, $"Could not reach the provider: {exc.Message}");
            }
        }

        /// <summary>
        /// Each builder makes an authenticated GET to the provider's model-listing endpoint;
        /// Anthropic takes the key in x-api-key together with a version header.
        /// </summary>
        private static System.Net.Http.HttpRequestMessage BuildAnthropicValidation(string key)
        {
            var request = new System.Net.Http.HttpRequestMessage(
                System.Net.Http.HttpMethod.Get,
                "https://api.anthropic.com/v1/models");
            request.Headers.Add("x-api-key", key);
            request.Headers.Add("anthropic-version", "2023-06-01");
            return request;
        }

        private static System.Net.Http.HttpRequestMessage BuildGoogleValidation(string key)
        {
            // Google takes the key as a query parameter, escaped so characters such as & or =
            // cannot alter the URL.
            var url = $"https://generativelanguage.googleapis.com/v1beta/models?key={System.Uri.EscapeDataString(key)}";
            return new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
        }

        private static System.Net.Http.HttpRequestMessage BuildOpenAiValidation(string key)
        {
            var request = new System.Net.Http.HttpRequestMessage(
                System.Net.Http.HttpMethod.Get,
                "https://api.openai.com/v1/models");
            // OpenAI and DeepSeek both use a Bearer token in the Authorization header.
            request.Headers.Add("Authorization", $"Bearer {key}");
            return request;
        }

        private static System.Net.Http.HttpRequestMessage BuildDeepSeekValidation(string key)
        {
            var request = new System.Net.Http.HttpRequestMessage(
                System.Net.Http.HttpMethod.Get,
                "https://api.deepseek.com/v1/models");
            request.Headers.Add("Authorization", $"Bearer {key}");
            return request;
        }

        private static void OpenInBrowser(string url)
        {
            // An empty or null URL does nothing.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                // UseShellExecute lets the operating system open the URL with its default handler;
                // any failure is swallowed and the dialog stays open.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
                {
                    UseShellExecute = true,
                });
            }
            catch (System.Exception) { /* ignore: best-effort */ }
        }

        private void eOpen(object s, System.EventArgs e) => OpenInBrowser(AiProviderInfo.ConsoleUrl(_provider));
        private void eClearStored(object s, System.EventArgs e) => OnClearStoredKey();
        /// <summary>
        /// async void matches the event signature; OnConnect reports its failures through the
        /// status label.
        /// </summary>
        private async void eConnect(object s, System.EventArgs e) => await OnConnect();
        /// <summary>
        /// A null result is how callers see that the dialog was cancelled.
        /// </summary>
        private void eCancel(object s, System.EventArgs e) => Close((AiAccountResult)null);
    }

    /// <summary>
    /// Immutable pair returned by a successful Connect: the selected provider and the key that
    /// passed validation.
    /// </summary>
    internal sealed class AiAccountResult
    {
        public AiAccountResult(AiProvider provider, string apiKey)
        {
            Provider = provider;
            ApiKey = apiKey;
        }

        public AiProvider Provider { get; }
        public string ApiKey { get; }
    }
}
