/*
 * Dialog models for adding a script as a project command and for editing an existing one.
 * CommandVMBase keeps the shared form state: the description and help link setters revalidate on
 * every change and fold their results into CanApply, while the name checks push messages onto
 * NameTip. Each subclass seeds its fields and then runs the name, description and help checks
 * once, so flags and messages match the starting values. The add model builds a new
 * PriviZaCommandEditable, and the edit model writes back into the existing one.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// One entry in the command kind picker; Key is the enum member's name, so each kind yields a
  /// distinct key.
  /// </summary>
  public class CommandTypeChoice
  {
    public CommandTypeChoice(PriviZaCommandKind type, string title) { Type = type; Title = title; Key = type.ToString(); }
    public PriviZaCommandKind Type { get; }
    public string Title { get; }
    public string Key { get; }
  }

  public abstract partial class CommandVMBase : ProjectCodeVM
  {
    /// <summary>
    /// Characters allowed in command names; callers upper-case a character before looking it up, so
    /// lowercase letters pass too.
    /// </summary>
    protected const string CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ_0123456789";

    protected readonly ChoiceListAspect<CommandTypeChoice> m_types;
    protected bool m_doNotRepeat;

    protected string m_imageText, m_imageTip;
    protected string m_nameText, m_nameTip;
    protected string m_descText, m_descTip;
    protected string m_helpText, m_helpTip;
    protected string m_excludeText, m_excludeTip;
    protected string m_typesText, m_typesTip;
    protected string m_dnrText, m_dnrTip;
    protected string m_pathText, m_pathTip;

    protected string m_nameInvalid;
    protected string m_nameExists;
    protected string m_descRequired;
    protected string m_descInvalid;
    protected string m_helpInvalid;

    /// <summary>
    /// Results of the last description and help checks; CanApply needs both to be true.
    /// </summary>
    protected bool m_descValid;
    protected bool m_helpValid;

    protected string m_description;
    protected string m_helpUrlStr;

    public override IMessageTipAspect ImageSetTip { get; protected set; }
    public override IMessageTipAspect ExposureTip { get; protected set; }
    public override IMessageTipAspect NameTip { get; protected set; }
    public override IMessageTipAspect UriTip { get; protected set; }
    public IMessageTipAspect DescriptionTip { get; protected set; }
    public IMessageTipAspect HelpUrlTip { get; protected set; }
    public ITipAspect TypesTip { get; protected set; }
    public ITipAspect ExcludedTip { get; protected set; }
    public ITipAspect DoNotRepeatTip { get; protected set; }

    public override bool CanApply => base.CanApply && m_descValid && m_helpValid;

    public string Description
    {
      get => m_description;
      set
      {
        // Null is stored as empty text, so comparisons, validation and change events never see
        // null.
        var strVal = value ?? string.Empty;
        if (m_description != strVal)
        {
          m_description = strVal;
          OnPropertyChanged();
          OnDescriptionChanged();
        }
      }
    }

    public string HelpUrlString
    {
      get => m_helpUrlStr;
      set
      {
        var strVal = value ?? string.Empty;
        if (m_helpUrlStr != strVal)
        {
          m_helpUrlStr = strVal;
          OnPropertyChanged();
          OnHelpUrlChanged();
        }
      }
    }

    public bool Excluded
    {
      // Any exposure at or above Private reads as excluded; clearing the flag resets to Default
      // rather than restoring an earlier value.
      get => m_exposure >= ProjectCodeExposure.Private;
      set
      {
        var expVal = value ? ProjectCodeExposure.Private : ProjectCodeExposure.Default;
        if (m_exposure != expVal)
        {
          Exposure = expVal;
          OnPropertyChanged();
        }
      }
    }

    public bool DoNotRepeat
    {
      get => m_doNotRepeat;
      set
      {
        if (m_doNotRepeat != value)
        {
          m_doNotRepeat = value;
          OnPropertyChanged();
        }
      }
    }

    public IChoiceListAspect<CommandTypeChoice> Types => m_types;

    public string DescriptionLabelText { get; protected set; }
    public string HelpLabelText { get; protected set; }
    public string TypesLabelText { get; protected set; }
    public string ExcludedText { get; protected set; }
    public string DoNotRepeatText { get; protected set; }

    public string PathLabelText { get; protected set; }
    public string PathRevealButtonTip { get; protected set; }

    /// <summary>
    /// Only an absolute m_uri is handed out; a relative one leaves uri null and returns false.
    /// </summary>
    public bool TryGetAbsolutePathUri(out Uri uri)
    {
      uri = null;
      if (m_uri.IsAbsoluteUri)
      {
        uri = m_uri;
        return true;
      }
      return false;
    }

    protected override string GetNameMissingError() => Localization.LocalizeString("Command name is required", 83);
    protected override string GetNameUniqueError() => Localization.LocalizeString("Command with same name already exists", 84);
    protected override string GetRelinkedMessage() => Localization.LocalizeString("Command is relinked to a new script.", 59);

    /// <summary>
    /// Bad characters are an error and fail the check. A name already used by a Rhino command that
    /// is not a PriviZa proxy only warns and passes without reaching the base check. Every other
    /// name goes to the base check.
    /// </summary>
    protected override bool CheckCommandName(string name)
    {
      if (!CheckNameChars(name))
      {
        NameTip.Messages.Push(new Message(m_msgId, m_nameInvalid, MessageKind.Error));
        return false;
      }
      if (Rhino.Commands.Command.IsCommand(name) && !PriviZaProjectServer.Instance.IsProxyCommand(name))
      {
        NameTip.Messages.Push(new Message(m_msgId, m_nameExists, MessageKind.Warning));
        return true;
      }
      return base.CheckCommandName(name);
    }

    /// <summary>
    /// Fails with an error message on empty or whitespace text or on any double quote; a passing
    /// value pops only this model's message id.
    /// </summary>
    protected virtual bool CheckCommandDesc(string desc)
    {
      if (string.IsNullOrWhiteSpace(desc))
      {
        DescriptionTip?.Messages?.Push(new Message(m_msgId, m_descRequired, MessageKind.Error));
        return false;
      }
      if (desc.Contains("\""))
      {
        DescriptionTip?.Messages?.Push(new Message(m_msgId, m_descInvalid, MessageKind.Error));
        return false;
      }
      DescriptionTip?.Messages?.Pop(m_msgId);
      return true;
    }

    protected virtual void OnDescriptionChanged()
    {
      m_descValid = CheckCommandDesc(m_description);
      OnPropertyChanged("CanApply");
    }

    /// <summary>
    /// An empty field or any absolute URI is valid, while a relative path such as help/page fails.
    /// HelpUrlTip is used without a null check, so InitTips must have set it before this runs.
    /// </summary>
    protected virtual void OnHelpUrlChanged()
    {
      if (string.IsNullOrWhiteSpace(m_helpUrlStr) || Uri.TryCreate(m_helpUrlStr, UriKind.Absolute, out _))
      {
        // Clears every message on this tip, not only this model's id.
        HelpUrlTip.Messages.PopAny();
        m_helpValid = true;
      }
      else
      {
        HelpUrlTip.Messages.Push(new Message(m_msgId, m_helpInvalid, MessageKind.Error));
        m_helpValid = false;
      }
      OnPropertyChanged("CanApply");
    }

    /// <summary>
    /// Builds every tip from the label and tip text pairs, so those fields must be filled first;
    /// only the name, path, description and help tips get message stacks.
    /// </summary>
    protected virtual void InitTips()
    {
      NameTip = new MessageTipVM(MessageKind.Warning, m_nameText, m_nameTip).AddMessageStack();
      UriTip = new MessageTipVM(MessageKind.Information, m_pathText, m_pathTip).AddMessageStack();

      DescriptionTip = new MessageTipVM(MessageKind.Warning, m_descText, m_descTip).AddMessageStack();
      HelpUrlTip = new MessageTipVM(MessageKind.Information, m_helpText, m_helpTip).AddMessageStack();
      ExcludedTip = new TipVM(MessageKind.Information, m_excludeText, m_excludeTip);

      ImageSetTip = new MessageTipVM(MessageKind.Information, m_imageText, m_imageTip);
      DoNotRepeatTip = new TipVM(MessageKind.Information, m_dnrText, m_dnrTip);
      TypesTip = new TipVM(MessageKind.Information, m_typesText, m_typesTip);
      ExposureTip = MessageTipVM.Empty;
    }

    /// <summary>
    /// Turns a file name into a command name: directory and extension are dropped, spaces become
    /// underscores or stay, leading underscores are skipped, and characters outside CHARS vanish
    /// while the rest keep their case. With replaceSpaces true, my-tool 2.py gives mytool_2.
    /// </summary>
    protected static string ConvertName(string name, bool replaceSpaces)
    {
      name = Path.GetFileNameWithoutExtension(name);
      var str = string.Empty;
      foreach (var ch in name)
      {
        var strChar = ch.ToString(CultureInfo.InvariantCulture);
        if (strChar == " ")
        {
          if (replaceSpaces)
            strChar = "_";
          else
          {
            str += strChar;
            continue;
          }
        }
        if (strChar == "_" && str.Length == 0) continue;
        if (CHARS.Contains(strChar.ToUpperInvariant()))
          str += strChar;
      }
      return str;
    }

    /// <summary>
    /// True only if every character is in CHARS, ignoring case; any space fails it, and an empty
    /// name passes because the loop never runs.
    /// </summary>
    protected static bool CheckNameChars(string name)
    {
      foreach (var ch in name)
      {
        var strChar = ch.ToString(CultureInfo.InvariantCulture);
        if ((strChar == " ") || !CHARS.Contains(strChar.ToUpperInvariant()))
          return false;
      }
      return true;
    }
  }

  public class CommandCreateVM : CommandVMBase
  {
    protected string m_langMismatch;

    public CommandCreateVM(IProject project, LanguageIdentity id, Uri uri, string langLabel) : base(project, id, uri, langLabel)
    {
      m_langMismatch = Localization.LocalizeString("Script language does not match \"{0}\"", 117);

      // When the language of the script at uri can be determined and differs from id, a warning is
      // queued; an unknown language adds nothing.
      if (TryQueryLanguageSpec(uri, out var langSpec))
      {
        if (!langSpec.Matches(id))
          Messages.Push(new Message(m_msgId, string.Format(m_langMismatch, langLabel), MessageKind.Warning));
      }

      m_title = Localization.LocalizeString("Add Command", 81);
      // The field is written directly with spaces turned into underscores, so no change event
      // fires; the explicit checks below cover that.
      m_name = ConvertName(Name, true);

      // Seeds the validity flags and tips; the description is still unset here, so CanApply stays
      // false until one is entered.
      OnNameChanged();
      OnDescriptionChanged();
      OnHelpUrlChanged();
    }

    public CommandCreateVM(IProject project, global::Rhino.Runtime.Code.Code code, string langLabel) : base(project, code, langLabel)
    {
      m_langMismatch = Localization.LocalizeString("Script language does not match \"{0}\"", 117);

      m_title = Localization.LocalizeString("Add Command", 82);
      m_name = ConvertName(Name, true);

      OnNameChanged();
      OnDescriptionChanged();
      OnHelpUrlChanged();
    }

    /// <summary>
    /// Types.Current must hold a selection, because its Type is read without a null check.
    /// </summary>
    public override ProjectCode Apply()
    {
      PriviZaCommandEditable cmd;
      // A non-empty id is carried into the new command; otherwise the constructor without an id is
      // used.
      if (m_id != Guid.Empty)
        cmd = new PriviZaCommandEditable(Types.Current.Type, LanguageSpec, m_uri, Name, m_id);
      else
        cmd = new PriviZaCommandEditable(Types.Current.Type, LanguageSpec, m_uri, Name);

      cmd.Image = ImageSet;
      cmd.Description = Description;
      cmd.IsExcluded = Excluded;
      cmd.DoNotRepeat = DoNotRepeat;
      // A help link is set only when the text converts to a Uri, and the same address fills both
      // slots of the UriSet.
      if (HelpUrlString.ToUri() is Uri url)
        cmd.HelpURL = new UriSet(url, url);

      return cmd;
    }
  }

  public class CommandEditVM : CommandVMBase
  {
    protected IMainEditor m_editor;

    public CommandEditVM(IMainEditor editor, IProject project, ProjectCode code, string langLabel) : base(project, code, langLabel)
    {
      m_editor = editor;
      m_title = Localization.LocalizeString("Edit Command", 32);

      // Fields are loaded directly so no change events fire during setup; the checks below then
      // validate the loaded values.
      if (m_code is PriviZaCommandEditable cmd)
      {
        // First throws InvalidOperationException when no choice has the stored kind.
        m_types.Current = m_types.First(k => k.Type == cmd.Kind);
        m_imageSet = cmd.Image?.ToSvgSet() ?? SvgSet.Empty;
        m_description = cmd.Description ?? string.Empty;
        // Only the Light address of the stored link is shown, and a missing one shows as empty
        // text.
        m_helpUrlStr = cmd.HelpURL.Light?.ToString() ?? string.Empty;
        m_doNotRepeat = cmd.DoNotRepeat;
      }

      OnNameChanged();
      OnDescriptionChanged();
      OnHelpUrlChanged();
    }

    /// <summary>
    /// Writes the form back into the same command object and returns it; code that is not a
    /// PriviZaCommandEditable comes back untouched.
    /// </summary>
    public override ProjectCode Apply()
    {
      if (m_code is PriviZaCommandEditable cmd)
      {
        cmd.Kind = Types.Current.Type;
        cmd.Image = ImageSet;
        cmd.Title = Name;
        cmd.Description = Description;
        cmd.IsExcluded = Excluded;
        cmd.DoNotRepeat = DoNotRepeat;
        // An emptied field clears the stored link.
        cmd.HelpURL = HelpUrlString.ToUri() is Uri url ? new UriSet(url, url) : UriSet.Empty;

        // With relink storage, the command points at the new script and the editor's open copy, if
        // any, reloads from it; otherwise the command is only marked edited.
        if (TryGetRelinkStorage(out var storage))
        {
          cmd.Relink(storage.Uri);

          if (m_editor.Codes.TryFind(m_code.Id, out var code))
            code.Code.Load(storage);
        }
        else cmd.OnEdited();
      }
      return m_code;
    }
  }
}
