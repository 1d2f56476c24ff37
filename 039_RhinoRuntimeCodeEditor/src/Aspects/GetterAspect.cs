/*
 * Turns free-form text input into a typed value and reports whether it is valid. Setting Input
 * triggers a parse through the abstract TryGetValue overload and pushes a message under one fixed
 * id. The public TryGetValue parses again on demand and succeeds only for non-blank, valid input.
 * TextPositionGetter specialises this for text positions.
 */
namespace Rhino.Runtime.Code.Editor.Aspects {
  using System;

  using Rhino.Runtime.Code.Editor.Models;
  using Rhino.Runtime.Code.Languages;
  using Rhino.Runtime.Code.Registry;
  using Rhino.Runtime.Code.Text;

  public interface IGetterAspect<V> : IAspect {
    bool TryGetValue(out V value);
    string Input { get; set; }
    MessageStack Messages { get; }
  }

  public abstract class GetterAspect<V> : Aspect, IGetterAspect<V> {
    protected abstract Result TryGetValue(string input, out V value);

    /// <summary>
    /// Created once per getter instance, so every message this getter pushes carries the same id.
    /// </summary>
    protected readonly Guid m_msgId = Guid.NewGuid();

    public bool HasInput => !string.IsNullOrWhiteSpace(m_input);
    public string Input {
      get { return m_input; }
      set {
        value ??= string.Empty;
        if (m_input?.Equals(value) ?? false)
          return;

        m_input = value;
        OnPropertyChanged(nameof(Input));
        OnPropertyChanged(nameof(HasInput));
        OnInputTextChanged();
      }
    }
    protected string m_input = string.Empty;
    public MessageStack Messages { get; protected set; } = new MessageStack();

    public bool TryGetValue(out V value) {
      value = default;
      // Blank input fails here, even though the parse treats blank as a success so that the prompt
      // is shown.
      if (HasInput && TryGetValue(m_input, out V x).Success) {
        value = x;
        return true;
      }
      return false;
    }

    protected virtual void OnInputTextChanged() {
      var result = TryGetValue(m_input, out _);
      // Every input change pushes a message: the prompt as Information while the input is valid or
      // empty, the error as Error otherwise.
      Messages.Push(new Message(
        m_msgId,
        result.Message,
        result.Success ? MessageKind.Information : MessageKind.Error));
    }
  }

  public abstract class TextPositionGetter : GetterAspect<TextPosition> {
    protected abstract string GetPromptMessage();
    protected abstract string GetErrorMessage();

    protected override Result TryGetValue(string input, out TextPosition position) {
      position = TextPosition.None;
      // A trailing colon gets a 1 appended, so an input such as "12:" is passed to the parser as
      // "12:1" instead of failing outright.
      if (input.EndsWith(':'.ToString()))
        input += "1";

      if (string.IsNullOrWhiteSpace(input) || TextPosition.TryParse(input, out position))
        return Result.Succeed(GetPromptMessage());

      return Result.Fail(GetErrorMessage());
    }
  }
}
