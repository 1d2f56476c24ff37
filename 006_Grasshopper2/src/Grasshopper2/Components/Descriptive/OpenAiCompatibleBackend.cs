/*
 * OpenAiCompatibleBackend turns a message history and a tool list into a chat-completions JSON
 * request, POSTs it with a bearer API key, and parses the first choice of the reply into either
 * one tool call or plain text. Rate-limit and overload statuses (429, 503) are retried after a
 * Retry-After delay or an exponential backoff. Other non-success statuses throw. A reply with an
 * unexpected shape is returned as explanatory text rather than thrown, so the caller always gets
 * an AiBackendResponse for a successful status.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Grasshopper2.Components.Descriptive
{
  /// <summary>
  /// Backend for providers that expose an OpenAI-compatible chat completions endpoint.
  /// </summary>
  public sealed class OpenAiCompatibleBackend : IAiBackend
  {
    /// <summary>
    /// One client per backend, with a two-minute timeout applied to every attempt.
    /// </summary>
    readonly HttpClient _http;
    readonly string _apiKey;
    readonly string _endpoint;
    readonly string _displayName;

    public string Model { get; set; }
    public AiProvider Provider { get; }
    /// <summary>
    /// Called with the request JSON and the raw response body after every attempt, including
    /// attempts that are retried.
    /// </summary>
    public Action<string, string> TranscriptCallback { get; set; }
    /// <summary>
    /// Sent as max_tokens in every request.
    /// </summary>
    public int MaxTokens { get; set; } = 8192;
    /// <summary>
    /// The number of retries after the first attempt, so the default 3 allows up to 4 requests.
    /// </summary>
    public int MaxRetries { get; set; } = 3;

    /// <summary>
    /// All three strings must be non-blank or construction fails; the provider is also used to
    /// choose the display name and the tool_choice behaviour.
    /// </summary>
    public OpenAiCompatibleBackend(AiProvider provider, string endpoint, string defaultModel, string apiKey)
    {
      if (string.IsNullOrWhiteSpace(endpoint))
      {
        throw new ArgumentException("Endpoint must not be empty.", nameof(endpoint));
      }
      if (string.IsNullOrWhiteSpace(defaultModel))
      {
        throw new ArgumentException("Default model must not be empty.", nameof(defaultModel));
      }
      if (string.IsNullOrWhiteSpace(apiKey))
      {
        throw new ArgumentException("API key must not be empty.", nameof(apiKey));
      }

      Provider = provider;
      Model = defaultModel;
      _endpoint = endpoint;
      _apiKey = apiKey;
      _displayName = AiProviderInfo.DisplayName(provider);
      _http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
    }

    public async Task<AiBackendResponse> Generate(AiMessage[] history, AiTool[] tools, CancellationToken cancellation)
    {
      // The payload is serialised once and the same JSON is resent on every retry.
      var payload = BuildPayload(history, tools);
      string json = JsonConvert.SerializeObject(payload);

      for (var attempt = 0; ; attempt++)
      {
        // Content and request are rebuilt for each attempt, because HttpClient does not accept the
        // same request message twice.
        using var content = new StringContent(json, Encoding.UTF8, "application/json");
        using var req = new HttpRequestMessage(HttpMethod.Post, _endpoint) { Content = content };
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _apiKey);

        using var resp = await _http.SendAsync(req, cancellation);
        string body = await resp.Content.ReadAsStringAsync();
        int status = (int)resp.StatusCode;
        TranscriptCallback?.Invoke(json, body);

        // Rate limited or overloaded; wait and try again.
        if ((status == 429 || status == 503) && attempt < MaxRetries)
        {
          // A server-supplied Retry-After takes precedence. Without one, the default MaxRetries of
          // 3 gives backoff waits of 2, 6 and 18 seconds.
          var delay = ParseRetryAfter(resp.Headers) ?? BackoffDelay(attempt);
          await Task.Delay(delay, cancellation);
          continue;
        }

        // This also covers a 429 or 503 once the retries are used up; the exception message
        // carries the status, reason phrase and body.
        if (!resp.IsSuccessStatusCode)
        {
          throw new InvalidOperationException($"{_displayName} API {status} {resp.ReasonPhrase}: {body}");
        }

        return ParseResponse(body);
      }
    }

    /// <summary>
    /// Both header forms get 500 ms of slack. A date that has already passed gives null, so the
    /// caller falls back to exponential backoff.
    /// </summary>
    static TimeSpan? ParseRetryAfter(HttpResponseHeaders headers)
    {
      var retryAfter = headers.RetryAfter;
      if (retryAfter is null)
      {
        return null;
      }

      if (retryAfter.Delta.HasValue)
      {
        return retryAfter.Delta.Value.Add(TimeSpan.FromMilliseconds(500));
      }

      if (retryAfter.Date.HasValue)
      {
        var wait = retryAfter.Date.Value - DateTimeOffset.UtcNow;
        if (wait > TimeSpan.Zero)
        {
          return wait.Add(TimeSpan.FromMilliseconds(500));
        }
      }

      return null;
    }

    /// <summary>
    /// Computes 2 × 3^attempt seconds: attempt 0 gives 2 s, attempt 1 gives 6 s, attempt 2 gives 18
    /// s.
    /// </summary>
    static TimeSpan BackoffDelay(int attempt) => TimeSpan.FromSeconds(2.0 * Math.Pow(3.0, attempt));

    object BuildPayload(AiMessage[] history, AiTool[] tools)
    {
      var messages = new List<object>();
      foreach (var message in history)
      {
        // Each role maps to one wire message; messages with a role not listed here are left out of
        // the request.
        switch (message.Role)
        {
          case AiMessageRole.System:
            messages.Add(new { role = "system", content = message.Text ?? string.Empty });
            break;

          case AiMessageRole.User:
            messages.Add(new { role = "user", content = message.Text ?? string.Empty });
            break;

          case AiMessageRole.Assistant:
            // An assistant turn that made a tool call is sent with null content and exactly one
            // tool_calls entry, so the following tool-role message can refer to it by id.
            if (message.ToolCall != null)
            {
              var call = new Dictionary<string, object>
              {
                ["role"] = "assistant",
                ["content"] = null,
                ["tool_calls"] = new[]
                {
                  new
                  {
                    // A missing id is sent as an empty string and missing arguments as an empty
                    // JSON object.
                    id = message.ToolCall.Id ?? string.Empty,
                    type = "function",
                    function = new
                    {
                      name = message.ToolCall.Name,
                      arguments = message.ToolCall.ArgumentsJson ?? "{}",
                    },
                  },
                },
              };
              // reasoning_content is attached only when present, and in the same way for tool-call
              // and text replies.
              if (!string.IsNullOrEmpty(message.ReasoningContent))
              {
                call["reasoning_content"] = message.ReasoningContent;
              }
              messages.Add(call);
              break;
            }

            var reply = new Dictionary<string, object>
            {
              ["role"] = "assistant",
              ["content"] = message.Text ?? string.Empty,
            };
            if (!string.IsNullOrEmpty(message.ReasoningContent))
            {
              reply["reasoning_content"] = message.ReasoningContent;
            }
            messages.Add(reply);
            break;

          // A tool result is linked back to its call through tool_call_id, taken from ToolUseId.
          case AiMessageRole.Tool:
            messages.Add(new
            {
              role = "tool",
              tool_call_id = message.ToolUseId ?? string.Empty,
              content = message.Text ?? string.Empty,
            });
            break;
        }
      }

      // Each tool's schema is parsed into a JSON object so it is embedded as nested JSON, not as a
      // quoted string.
      var toolList = new List<object>();
      foreach (var tool in tools)
      {
        toolList.Add(new
        {
          type = "function",
          function = new
          {
            name = tool.Name,
            description = tool.Description,
            parameters = SafeParseObject(tool.ParametersJsonSchema),
          },
        });
      }

      // parallel_tool_calls is false, which matches ParseResponse using only the first tool call.
      var payload = new Dictionary<string, object>
      {
        ["model"] = Model,
        ["max_tokens"] = MaxTokens,
        ["messages"] = messages.ToArray(),
        ["tools"] = toolList.ToArray(),
        ["parallel_tool_calls"] = false,
      };
      // Every provider except AiProvider.DeepSeek is told a tool call is required; for DeepSeek
      // the field is left out.
      if (Provider != AiProvider.DeepSeek)
      {
        payload["tool_choice"] = "required";
      }
      return payload;
    }

    /// <summary>
    /// Only choices[0] is read. Any parse or shape problem becomes a text response that quotes a
    /// truncated part of the body.
    /// </summary>
    AiBackendResponse ParseResponse(string body)
    {
      JObject root;
      try
      {
        // Bodies that are not JSON objects, such as an array, also fail here and take the text
        // fallback.
        root = JObject.Parse(body);
      }
      catch
      {
        return AiBackendResponse.FromText($"({_displayName} returned non-JSON body: {Truncate(body, 300)})");
      }

      var choices = root["choices"] as JArray;
      if (choices is null || choices.Count == 0)
      {
        return AiBackendResponse.FromText($"({_displayName} returned no choices. Raw: {Truncate(body, 400)})");
      }

      var choice = choices[0] as JObject;
      var message = choice?["message"] as JObject;
      string finishReason = (string)choice?["finish_reason"];
      string reasoning = (string)message?["reasoning_content"];

      // A tool call wins over any text content in the same message.
      var toolCalls = message?["tool_calls"] as JArray;
      if (toolCalls != null && toolCalls.Count > 0)
      {
        var call = toolCalls[0] as JObject;
        var function = call?["function"] as JObject;
        string id = (string)call?["id"];
        string name = (string)function?["name"];
        // Only the first call is returned; the number of extra calls is passed along as
        // droppedCalls so the caller can react to them.
        string arguments = (string)function?["arguments"] ?? "{}";
        int droppedCalls = toolCalls.Count - 1;
        return AiBackendResponse.FromToolCall(new AiToolCall(id, name, arguments), droppedCalls, reasoning);
      }

      // Used only when there is no tool call; empty or missing content falls through to the
      // diagnostic message below.
      string text = (string)message?["content"];
      if (!string.IsNullOrEmpty(text))
      {
        return AiBackendResponse.FromText(text, reasoning);
      }

      string reason = string.IsNullOrEmpty(finishReason) ? "unknown" : finishReason;
      return AiBackendResponse.FromText(
        $"({_displayName} returned neither tool_calls nor content. finish_reason={reason}. Raw: {Truncate(body, 400)})");
    }

    /// <summary>
    /// Empty or null input gives an empty string; longer input is cut to maxLength characters and
    /// marked with "...".
    /// </summary>
    static string Truncate(string value, int maxLength)
    {
      if (string.IsNullOrEmpty(value))
      {
        return string.Empty;
      }
      if (value.Length > maxLength)
      {
        return value.Substring(0, maxLength) + "...";
      }
      return value;
    }

    /// <summary>
    /// Blank or unparsable schema text becomes an empty object, so one bad schema does not stop the
    /// request from being built.
    /// </summary>
    static JObject SafeParseObject(string json)
    {
      if (string.IsNullOrWhiteSpace(json))
      {
        return new JObject();
      }
      try
      {
        return JObject.Parse(json);
      }
      catch
      {
        return new JObject();
      }
    }
  }
}
