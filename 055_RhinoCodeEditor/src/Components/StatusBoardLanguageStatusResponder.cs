/*
 * Turns language loading progress and errors into status text for a MessageStack by overriding the
 * text builders of MessageStackLanguageStatusResponder. The default, loading and error texts come
 * from strings the caller supplies. The loading and error strings are format strings filled with
 * one argument, the language spec or the language name. Both progress texts end with a whole
 * percentage padded to width three.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Provides the messages from the language manager as message stack messages.
/// This is useful if you want multiple messages visible at the same time.
/// </summary>
public class StatusBoardLanguageStatusResponder : MessageStackLanguageStatusResponder
{
    #region Fields
    
    protected readonly string m_defaultMsg;
    /// <summary>
    /// Format strings get exactly one argument, so {0} is the only placeholder they can use.
    /// </summary>
    protected readonly string m_loadingMessageFormat;
    protected readonly string m_errorMessageFormat;
    
    #endregion
    
    #region Constructors
    
    public StatusBoardLanguageStatusResponder(MessageStack messages, LanguageSpec spec,
        string defaultMessage, string loadingMessageFormat, string errorMessageFormat) : base(messages, spec)
    {
        m_defaultMsg = defaultMessage;
        m_loadingMessageFormat = loadingMessageFormat;
        m_errorMessageFormat = errorMessageFormat;
    }

    public StatusBoardLanguageStatusResponder(MessageStack messages,
        string defaultMessage, string loadingMessageFormat, string errorMessageFormat) : base(messages)
    {
        m_defaultMsg = defaultMessage;
        m_loadingMessageFormat = loadingMessageFormat;
        m_errorMessageFormat = errorMessageFormat;
    }
    
    #endregion
    
    #region Methods
    
    /// <inheritdoc />
    protected override string GetDefaultMessage()
    {
        return m_defaultMsg;
    }

    /// <inheritdoc />
    protected override string GetMessage(LanguageSpec spec)
    {
        // Custom because we don't know the language name.
        return string.Format(m_loadingMessageFormat, spec);
    }

    /// <inheritdoc />
    protected override string GetMessage(LanguageLoadProgressReport report)
    {
        // The value is a fraction, so 0.42 becomes 42, and {percent,3} pads it to " 42%".
        var percent = Convert.ToInt32(report.Value * 100f);
        return $"{GetDefaultMessage()} - ({report.LanguageSpec}) {percent,3}%";
    }
    
    /// <inheritdoc />
    protected override string GetMessage(ILanguage language, ProgressChangedEventArgs report)
    {
        // The percentage is worked out the same way, but the prefix is the language's own progress
        // message instead of the default message.
        var totalRead = Convert.ToInt32(language.Status.Progress.Value * 100f);
        var langName = language.Id.GetNameWithMajor();
        return $"{language.Status.Progress.Message} - ({langName}) {totalRead,3}%";
    }

    /// <inheritdoc />
    protected override string GetErroredMessage(ILanguage language)
    {
        var langName = language.Id.GetNameWithMajor();

        // The error format's {0} receives the name that GetNameWithMajor returns.
        return string.Format(m_errorMessageFormat, langName);
    }
    
    #endregion
}
