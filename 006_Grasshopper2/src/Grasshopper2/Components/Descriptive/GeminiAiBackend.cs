/*
 * Sends a conversation and a tool list to the Gemini generateContent endpoint and turns the reply
 * into one text or tool-call result. Generate builds the payload once with BuildPayload and posts
 * it in a loop that retries rate-limited (429) and unavailable (503) replies. It reports every
 * request/response pair to TranscriptCallback and hands the successful body to ParseResponse.
 * BuildPayload maps history roles onto Gemini's user/model contents plus a separate system
 * instruction. ParseResponse reads only the first candidate, skips thought parts and prefers the
 * first function call over any text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// Drives the Google Gemini API with native tool calling.
    /// </summary>
    public sealed class GeminiAiBackend : IAiBackend
    {
        /// <summary>
        /// Generate appends the escaped model name, the ":generateContent" method and the key query
        /// string to this prefix.
        /// </summary>
        private const string BaseUrl = "https://generativelanguage.googleapis.com/v1beta/models/";

        /// <summary>
        /// Created once per backend with a five-minute timeout and reused for every request and
        /// retry.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// Sent as the "key" query parameter of each request URL, not as a header.
        /// </summary>
        private readonly string _apiKey;

        public AiProvider Provider { get; } = AiProvider.Google;
        /// <summary>
        /// Receives the request JSON and the raw response body after every attempt, including ones
        /// that are retried or end in an exception.
        /// </summary>
        public Action<string, string> TranscriptCallback { get; set; }
        public string Model { get; set; } = "gemini-2.5-pro";
        public int MaxTokens { get; set; } = 8192;
        /// <summary>
        /// Counts retries beyond the first attempt, so the default of 3 allows up to four requests
        /// for one Generate call.
        /// </summary>
        public int MaxRetries { get; set; } = 3;

        public GeminiAiBackend(string apiKey)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
                throw new ArgumentException("API key must not be empty.", nameof(apiKey));
            _apiKey = apiKey;
            _http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        }
        public async Task<AiBackendResponse> Generate(AiMessage[] history, AiTool[] tools, CancellationToken cancellation)
        {
            // Serialized once outside the loop, so every retry resends exactly the same JSON
            // string.
            var payloadObj = BuildPayload(history, tools);
            string json = JsonConvert.SerializeObject(payloadObj);
            // Both parts are escaped so that characters such as '/' or '&' cannot alter the path
            // or the query string.
            string url = BaseUrl + Uri.EscapeDataString(Model) + ":generateContent?key=" + Uri.EscapeDataString(_apiKey);

            int attempt = 0;
            while (true)
            {
                // A fresh content and request message is built on each pass because HttpClient
                // refuses to send the same HttpRequestMessage twice.
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                using (var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = content })
                using (var resp = await _http.SendAsync(req, cancellation))
                {
                    // The body is read before the status check because the retry-delay parsing,
                    // the transcript and the error message all need it.
                    string body = await resp.Content.ReadAsStringAsync();
                    int code = (int)resp.StatusCode;
                    TranscriptCallback?.Invoke(json, body);

                    // A rate-limit reply waits for the server-supplied delay, or 10 seconds if
                    // none can be read, while retries remain.
                    if (code == 429 && attempt < MaxRetries)
                    {
                        var delay = ParseRetryDelay(body) ?? TimeSpan.FromSeconds(10);
                        await Task.Delay(delay, cancellation);
                        attempt++;
                        continue;
                    }
                    if (code == 503 && attempt < MaxRetries)
                    {
                        // Exponential backoff of 5 × 3^attempt seconds: attempts 0, 1 and 2 wait
                        // 5, 15 and 45 seconds.
                        var delay = TimeSpan.FromSeconds(5.0 * Math.Pow(3.0, attempt));
                        await Task.Delay(delay, cancellation);
                        attempt++;
                        continue;
                    }

                    // Reached for any other error status, or for 429/503 once MaxRetries is used
                    // up; the body goes into the message.
                    if (!resp.IsSuccessStatusCode)
                        throw new InvalidOperationException($"Gemini API {code} {resp.ReasonPhrase}: {body}");

                    // Malformed or empty replies do not throw here; ParseResponse reports them as
                    // parenthesized text.
                    return ParseResponse(body);
                }
            }
        }

        /// <summary>
        /// Gemini returns errors with a details array containing RetryInfo:
        ///   "retryDelay": "52s"
        /// Extract that, falling back to null if not present.
        /// </summary>
        private static TimeSpan? ParseRetryDelay(string body)
        {
            try
            {
                var root = JObject.Parse(body);
                var details = root["error"]?["details"] as JArray;
                if (details == null) return null;
                foreach (var d in details.OfType<JObject>())
                {
                    var type = (string)d["@type"];
                    // Matches by suffix, so any "@type" value ending in "RetryInfo" qualifies.
                    if (type != null && type.EndsWith("RetryInfo", StringComparison.Ordinal))
                    {
                        var delay = (string)d["retryDelay"];
                        // Expects a number followed by "s"; for "52s" the margin gives 52.5
                        // seconds, while "1m" or a missing field moves on to the next detail.
                        if (!string.IsNullOrEmpty(delay) && delay.EndsWith("s", StringComparison.Ordinal) &&
                            double.TryParse(delay.Substring(0, delay.Length - 1),
                                NumberStyles.Float, CultureInfo.InvariantCulture, out double secs))
                        {
                            return TimeSpan.FromSeconds(secs + 0.5);
                        }
                    }
                }
            }
            catch { /* body wasn't JSON, ignore */ }
            // Returned when the body is not JSON, has no details array or has no parseable
            // RetryInfo entry.
            return null;
        }
        /// <summary>
        /// Convert conversation history → Gemini JSON. Gemini expects a top-level
        /// systemInstruction object plus a contents array whose items are
        /// { role: user|model, parts: [...] }. Tools live under tools[].functionDeclarations.
        /// </summary>
        private object BuildPayload(AiMessage[] history, AiTool[] tools)
        {
            // Several system messages are kept in order as parts of a single systemInstruction
            // instead of entries in contents.
            var systemParts = new List<object>();
            var contents = new List<object>();

            foreach (var m in history)
            {
                switch (m.Role)
                {
                    case AiMessageRole.System:
                        systemParts.Add(new { text = m.Text ?? string.Empty });
                        break;
                    case AiMessageRole.User:
                        contents.Add(new
                        {
                            role = "user",
                            parts = new object[] { new { text = m.Text ?? string.Empty } }
                        });
                        break;
                    case AiMessageRole.Assistant:
                        // A tool-calling assistant turn is replayed as a functionCall part;
                        // arguments that are blank or not a JSON object become an empty object.
                        if (m.ToolCall != null)
                        {
                            contents.Add(new
                            {
                                role = "model",
                                parts = new object[]
                                {
                                    new
                                    {
                                        functionCall = new
                                        {
                                            name = m.ToolCall.Name,
                                            args = SafeParseObject(m.ToolCall.ArgumentsJson)
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            contents.Add(new
                            {
                                role = "model",
                                parts = new object[] { new { text = m.Text ?? string.Empty } }
                            });
                        }
                        break;
                    // Tool results are sent in the user role as a functionResponse, with the tool
                    // text wrapped under a "result" key.
                    case AiMessageRole.Tool:
                        contents.Add(new
                        {
                            role = "user",
                            parts = new object[]
                            {
                                new
                                {
                                    functionResponse = new
                                    {
                                        name = m.ToolName ?? string.Empty,
                                        response = new { result = m.Text ?? string.Empty }
                                    }
                                }
                            }
                        });
                        break;
                }
            }

            var toolDecls = new List<object>();
            // Each schema string is parsed into an object; a blank or invalid schema yields empty
            // parameters instead of an error.
            foreach (var t in tools)
            {
                toolDecls.Add(new
                {
                    name = t.Name,
                    description = t.Description,
                    parameters = SafeParseObject(t.ParametersJsonSchema)
                });
            }

            // A dictionary is used so that systemInstruction can be added only when needed; the
            // key spellings are sent exactly as written.
            var payload = new Dictionary<string, object>
            {
                ["contents"] = contents.ToArray(),
                ["tools"] = new[] { new { functionDeclarations = toolDecls.ToArray() } },
                ["generationConfig"] = new { maxOutputTokens = MaxTokens },
                ["tool_config"] = new { function_calling_config = new { mode = "ANY" } }
            };

            // Omitted entirely when the history has no system messages.
            if (systemParts.Count > 0)
                payload["systemInstruction"] = new { parts = systemParts.ToArray() };

            return payload;
        }

        /// <summary>
        /// Every failure case returns a parenthesized text message instead of throwing, so callers
        /// receive it as ordinary model output.
        /// </summary>
        private static AiBackendResponse ParseResponse(string body)
        {
            JObject root;
            try { root = JObject.Parse(body); }
            catch
            {
                return AiBackendResponse.FromText("(Gemini returned non-JSON body: " + Truncate(body, 300) + ")");
            }

            // A blocked prompt is checked first because it comes with no usable candidates.
            string blockReason = (string)(root["promptFeedback"] as JObject)?["blockReason"];
            if (!string.IsNullOrEmpty(blockReason))
                return AiBackendResponse.FromText("(Gemini rejected the prompt: blockReason=" + blockReason + ")");

            var candidates = root["candidates"] as JArray;
            if (candidates == null || candidates.Count == 0)
            {
                return AiBackendResponse.FromText("(Gemini returned no candidates. Raw: " + Truncate(body, 400) + ")");
            }

            // Only the first candidate is used; any others are ignored.
            var cand = candidates[0] as JObject;
            string finishReason = (string)cand?["finishReason"];

            var parts = (cand?["content"] as JObject)?["parts"] as JArray;
            if (parts == null || parts.Count == 0)
            {
                string fr = string.IsNullOrEmpty(finishReason) ? "unknown" : finishReason;
                return AiBackendResponse.FromText("(Gemini returned no content. finishReason=" + fr + ")");
            }

            // Walk parts. Gemini sometimes returns thinking parts ({thought:true, text:""})
            // alongside functionCall/text. Also, when both a text part and a
            // functionCall part are present, prefer the functionCall for tool-call
            // round-trips so the agent loop can continue.
            JObject firstFunctionCall = null;
            // Counts every functionCall part, the first included, so the number of extras is this
            // count minus one.
            int extraFunctionCalls = 0;
            var textParts = new List<string>();
            var sawParts = new List<string>();

            foreach (var p in parts.OfType<JObject>())
            {
                // Thought parts are skipped even when they carry text.
                bool isThought = (bool?)p["thought"] == true;
                if (isThought) { sawParts.Add("thought"); continue; }

                var fc = p["functionCall"] as JObject;
                if (fc != null)
                {
                    sawParts.Add("functionCall");
                    extraFunctionCalls++;
                    if (firstFunctionCall == null) firstFunctionCall = fc;
                    continue;
                }

                // Parts with empty or missing text fall through and are recorded as "other".
                string t = (string)p["text"];
                if (!string.IsNullOrEmpty(t))
                {
                    sawParts.Add("text");
                    textParts.Add(t);
                    continue;
                }
                sawParts.Add("other");
            }

            if (firstFunctionCall != null)
            {
                string name = (string)firstFunctionCall["name"];
                // Arguments are re-serialized as compact JSON, and "{}" is used when the call has
                // no args.
                string args = firstFunctionCall["args"]?.ToString(Formatting.None) ?? "{}";
                // The parsed functionCall has no id to reuse, so one is built as "gem_" plus 16
                // hex characters of a new GUID.
                string id = "gem_" + Guid.NewGuid().ToString("N").Substring(0, 16);
                // With three functionCall parts, the first is returned and extras is 2.
                int extras = extraFunctionCalls - 1;
                return AiBackendResponse.FromToolCall(new AiToolCall(id, name, args), extras);
            }

            // The message lists the part kinds seen, e.g. "thought, other", to explain why nothing
            // was usable.
            if (textParts.Count == 0)
            {
                string fr = string.IsNullOrEmpty(finishReason) ? "unknown" : finishReason;
                return AiBackendResponse.FromText(
                    "(Gemini returned " + parts.Count + " parts (kinds: " + string.Join(", ", sawParts) +
                    ") with no usable text or functionCall. finishReason=" + fr +
                    ". Raw: " + Truncate(body, 400) + ")");
            }
            // Multiple text parts are joined with newlines in their original order.
            return AiBackendResponse.FromText(string.Join("\n", textParts));
        }

        private static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            // With maxLength 300, a 500-character body becomes its first 300 characters plus
            // "...".
            return value.Length <= maxLength ? value : value.Substring(0, maxLength) + "...";
        }

        /// <summary>
        /// Never throws: null, whitespace, invalid JSON or JSON that is not an object all yield an
        /// empty JObject.
        /// </summary>
        private static JObject SafeParseObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return new JObject();
            try { return JObject.Parse(json); }
            catch { return new JObject(); }
        }
    }
}
