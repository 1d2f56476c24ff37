/*
 * Sends a conversation to Anthropic's Messages API and turns the reply into an AiBackendResponse.
 * Generate builds an anonymous payload with BuildPayload, serialises it with Json.NET, and posts
 * it with the key and version headers. It then passes the raw request and reply to
 * TranscriptCallback and hands a successful body to ParseResponse. System messages become cached
 * blocks of the top-level system field, assistant tool calls become tool_use blocks, and tool
 * results go back as user tool_result blocks. The HttpClient and key belong to each instance, and
 * Model and MaxTokens are read on every call.
 */
using System;
using System.Collections.Generic;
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
    /// Backend implementation that targets Anthropic's Messages API with native tool use. Converts
    /// the provider-agnostic <see cref="AiMessage"/>/<see cref="AiTool"/> types into the
    /// Anthropic wire format on each call and parses the response back into an
    /// <see cref="AiBackendResponse"/>.
    /// All <see cref="AiMessageRole.System"/> messages are sent as blocks of the top-level
    /// <c>system</c> field; tool results are sent as user messages.
    /// </summary>
    public sealed class AnthropicAiBackend : IAiBackend
    {
        const string Endpoint = "https://api.anthropic.com/v1/messages";
        const string AnthropicVersion = "2023-06-01";

        /// <summary>
        /// Each backend instance owns one HttpClient with a two-minute timeout and reuses it for
        /// every Generate call.
        /// </summary>
        readonly HttpClient _http;
        readonly string _apiKey;

        public AiProvider Provider { get; }
        public Action<string, string> TranscriptCallback { get; set; }

        /// <summary>Model id sent on every request. Defaults to <c>claude-opus-4-7</c>.</summary>
        public string Model { get; set; } = "claude-opus-4-7";

        /// <summary>Hard ceiling on response length, in tokens.</summary>
        public int MaxTokens { get; set; } = 8192;

        /// <summary>
        /// Rejects null, empty or whitespace-only keys at construction, so every request carries a
        /// non-blank x-api-key header.
        /// </summary>
        public AnthropicAiBackend(string apiKey)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
                throw new ArgumentException("API key must not be empty.", nameof(apiKey));
            _apiKey = apiKey;
            _http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
        }

        public async Task<AiBackendResponse> Generate(AiMessage[] history, AiTool[] tools, CancellationToken cancellation)
        {
            var payload = BuildPayload(history, tools);
            var serialised = JsonConvert.SerializeObject(payload);

            using (var content = new StringContent(serialised, Encoding.UTF8, "application/json"))
            using (var req = new HttpRequestMessage(HttpMethod.Post, Endpoint) { Content = content })
            {
                req.Headers.Add("x-api-key", _apiKey);
                req.Headers.Add("anthropic-version", AnthropicVersion);

                // The cancellation token goes to SendAsync. Cancelling there ends the call with an
                // exception before any transcript is recorded.
                using (var resp = await _http.SendAsync(req, cancellation))
                {
                    var body = await resp.Content.ReadAsStringAsync();
                    // The transcript is recorded before the status check, so failed calls are
                    // captured too. A non-success status then throws, with the status code and
                    // full body in the message.
                    TranscriptCallback?.Invoke(serialised, body);
                    if (!resp.IsSuccessStatusCode)
                        throw new InvalidOperationException($"Anthropic API {(int)resp.StatusCode} {resp.ReasonPhrase}: {body}");
                    return ParseResponse(body);
                }
            }
        }

        private object BuildPayload(AiMessage[] history, AiTool[] tools)
        {
            var systemBlocks = new List<object>();
            var messages = new List<object>();

            // Messages keep their history order. System messages are pulled out into the separate
            // system list, so a system message placed mid-history still ends up at the top of the
            // request.
            foreach (var m in history)
            {
                switch (m.Role)
                {
                    // Each system block is marked ephemeral for prompt caching, so later requests
                    // that start with the same system text can reuse the cached prefix.
                    case AiMessageRole.System:
                        systemBlocks.Add(new
                        {
                            type = "text",
                            text = m.Text ?? string.Empty,
                            cache_control = new { type = "ephemeral" }
                        });
                        break;
                    case AiMessageRole.User:
                        messages.Add(new { role = "user", content = m.Text ?? string.Empty });
                        break;
                    case AiMessageRole.Assistant:
                        // An assistant turn is sent either as a tool call or as text, not both.
                        // When ToolCall is set, Text is dropped and the stored arguments are
                        // re-parsed into the input object.
                        if (m.ToolCall != null)
                        {
                            messages.Add(new
                            {
                                role = "assistant",
                                content = new[]
                                {
                                    new { type = "tool_use",
                                          id   = m.ToolCall.Id ?? string.Empty,
                                          name = m.ToolCall.Name,
                                          input = SafeParseObject(m.ToolCall.ArgumentsJson) }
                                }
                            });
                        }
                        else
                        {
                            messages.Add(new { role = "assistant", content = m.Text ?? string.Empty });
                        }
                        break;
                    // Tool results are sent with role user. tool_use_id links each result to the
                    // tool_use block whose id came from the earlier AiToolCall.Id.
                    case AiMessageRole.Tool:
                        messages.Add(new
                        {
                            role = "user",
                            content = new[]
                            {
                                new { type = "tool_result",
                                      tool_use_id = m.ToolUseId ?? string.Empty,
                                      content = m.Text ?? string.Empty }
                            }
                        });
                        break;
                }
            }

            var toolDefs = new List<object>();
            // Each schema string is parsed into a JSON object so it nests as an object in the
            // payload instead of a quoted string.
            foreach (var t in tools)
            {
                toolDefs.Add(new
                {
                    name         = t.Name,
                    description  = t.Description,
                    input_schema = SafeParseObject(t.ParametersJsonSchema)
                });
            }

            // The anonymous property names become the JSON field names, so renaming one changes
            // what the API receives.
            return new
            {
                model      = Model,
                max_tokens = MaxTokens,
                system     = systemBlocks.ToArray(),
                messages   = messages.ToArray(),
                tools      = toolDefs.ToArray()
            };
        }

        private static AiBackendResponse ParseResponse(string body)
        {
            var obj = JObject.Parse(body);
            var content = obj["content"] as JArray;
            // A reply whose content array is missing or empty yields empty text rather than an
            // error.
            if (content == null || content.Count == 0)
                return AiBackendResponse.FromText(string.Empty);

            // Take the FIRST tool_use block as the call to execute. Remaining tool_use blocks
            // were queued by the model; we surface the count so the orchestration loop can
            // resume the conversation and let the model re-issue subsequent calls one at a time.
            JObject firstToolUse = null;
            int toolUseCount = 0;
            var textParts = new List<string>();
            foreach (var block in content.OfType<JObject>())
            {
                var type = (string)block["type"];
                if (type == "tool_use")
                {
                    toolUseCount++;
                    if (firstToolUse == null) firstToolUse = block;
                }
                else if (type == "text")
                {
                    textParts.Add((string)block["text"] ?? string.Empty);
                }
            }

            // When any tool_use block exists, the collected text is discarded and only the first
            // call is returned. For example, three tool_use blocks give the first call with a
            // pending count of 2.
            if (firstToolUse != null)
            {
                var id   = (string)firstToolUse["id"];
                var name = (string)firstToolUse["name"];
                // A missing input becomes "{}". Formatting.None keeps the arguments on a single
                // line.
                var inputJson = firstToolUse["input"]?.ToString(Formatting.None) ?? "{}";
                var pendingCount = toolUseCount - 1;
                return AiBackendResponse.FromToolCall(new AiToolCall(id, name, inputJson), pendingCount);
            }
            // With no tool call, text blocks are joined with newlines; blocks "a" and "b" give
            // "a\nb".
            return AiBackendResponse.FromText(string.Join("\n", textParts));
        }

        /// <summary>
        /// Returns an empty object for blank text or for any parse failure, including JSON whose
        /// root is an array. A bad schema or argument string therefore leaves an empty object in
        /// the payload instead of throwing.
        /// </summary>
        private static JObject SafeParseObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new JObject();
            try { return JObject.Parse(json); }
            catch { return new JObject(); }
        }
    }
}
