/*
 * Maps each AiProvider value to what the UI shows for it: a display name, a preloaded icon, an
 * accent colour, the key-console address, an implemented flag and a sign-in note. Every lookup is
 * a switch over the same four enum members and throws ArgumentOutOfRangeException for any other
 * value. Adding a provider to the enum therefore means adding a case to each method, or callers
 * will throw for the new value. The icons are resolved once into static fields and shared by every
 * caller.
 */
using System;
using Eto.Drawing;
using Grasshopper2.UI.Icon;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// Static metadata for the four AI providers: the display name, the branded icon, the tint
    /// colour, and where the user goes to grab an API key.
    /// </summary>
    public static class AiProviderInfo
    {
        /// <summary>
        /// Icons are looked up by name once, when the class is first used, so DisplayIcon hands out
        /// the same instance on every call instead of reloading it.
        /// </summary>
        static readonly IIcon _iconClaude = AbstractIcon.FromName("LogoClaude");
        static readonly IIcon _iconChatGpt = AbstractIcon.FromName("LogoChatGpt");
        static readonly IIcon _iconGemini = AbstractIcon.FromName("LogoGemini");
        static readonly IIcon _iconDeepSeek = AbstractIcon.FromName("LogoDeepSeek");

        /// <summary>
        /// Returns the human-readable provider name. An undefined value, such as an arbitrary
        /// integer cast to AiProvider, throws rather than falling back to a default label.
        /// </summary>
        public static string DisplayName(AiProvider provider)
        {
            switch (provider)
            {
                case AiProvider.Anthropic: return "Anthropic Claude";
                case AiProvider.OpenAi:    return "OpenAI ChatGPT";
                case AiProvider.Google:    return "Google AI Studio";
                case AiProvider.DeepSeek:  return "DeepSeek";
                default: throw new ArgumentOutOfRangeException(nameof(provider));
            }
        }

        /// <summary>
        /// Returns one of the cached static icons, so all callers share that instance; any value
        /// outside the four cases throws.
        /// </summary>
        public static IIcon DisplayIcon(AiProvider provider)
        {
            switch (provider)
            {
                case AiProvider.Anthropic: return _iconClaude;
                case AiProvider.OpenAi:    return _iconChatGpt;
                case AiProvider.Google:    return _iconGemini;
                case AiProvider.DeepSeek:  return _iconDeepSeek;
                default: throw new ArgumentOutOfRangeException(nameof(provider));
            }
        }

        /// <summary>Accent colour associated with each provider.</summary>
        public static Color DisplayTint(AiProvider provider)
        {
            // Colours come from the OpenColor palette. Like the other lookups, an unknown value
            // throws, so a caller never receives an empty or default colour.
            switch (provider)
            {
                case AiProvider.Anthropic: return OpenColor.Orange2;
                case AiProvider.OpenAi:    return OpenColor.Gray8;
                case AiProvider.Google:    return OpenColor.Yellow3;
                case AiProvider.DeepSeek:  return OpenColor.Blue2;
                default: throw new ArgumentOutOfRangeException(nameof(provider));
            }
        }

        /// <summary>URL of the page where the user generates or copies their API key.</summary>
        public static string ConsoleUrl(AiProvider provider)
        {
            // Each case returns a fixed string for the provider's key page; nothing here is built
            // from input.
            switch (provider)
            {
                case AiProvider.Anthropic: return "https://console.anthropic.com/settings/keys";
                case AiProvider.OpenAi:    return "https://platform.openai.com/api-keys";
                case AiProvider.Google:    return "https://aistudio.google.com/app/apikey";
                case AiProvider.DeepSeek:  return "https://platform.deepseek.com/api_keys";
                default: throw new ArgumentOutOfRangeException(nameof(provider));
            }
        }

        /// <summary>All four providers are implemented.</summary>
        public static bool IsImplemented(AiProvider provider)
        {
            // The four known values fall through to a single true, so this method either returns
            // true or throws; no input makes it return false.
            switch (provider)
            {
                case AiProvider.Anthropic:
                case AiProvider.OpenAi:
                case AiProvider.Google:
                case AiProvider.DeepSeek:
                    return true;
                default: throw new ArgumentOutOfRangeException(nameof(provider));
            }
        }

        /// <summary>Short sign-in explainer for each provider, noting how API access is billed.</summary>
        public static string SignInExplanation(AiProvider provider)
        {
            // The cases are listed in a different order from the other switches, but matching is
            // by value, so the order has no effect on the result.
            switch (provider)
            {
                case AiProvider.Anthropic: return "Sign in to console.anthropic.com and create a key. Anthropic bills per token; and quite a lot at that. Note that Claude.ai or " +
                        "Claude Code subscriptions do not include API credits; these are billed separately.";
                case AiProvider.Google:    return "Sign in with your Google account and create a key. The free tier is rate-limited and does not require a credit card. However, it " +
                        "is probably insufficiently advanced for use in this component.";
                case AiProvider.OpenAi:    return  "Sign in to platform.openai.com and create a key. OpenAI bills per token; you can set a monthly spending cap in the console.";
                case AiProvider.DeepSeek:  return      "Sign in to platform.deepseek.com and create a key. DeepSeek bills per token; their rates are competitive " +
                        "compared to the other providers.";
                default: throw new ArgumentOutOfRangeException(nameof(provider));
            }
        }
    }
}
