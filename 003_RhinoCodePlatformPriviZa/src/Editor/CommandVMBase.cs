/*
 * Builds the shared parts of the command dialog's view model. Each of the three constructors hands
 * its arguments to the base, then fills in the command-kind choices and the dialog's label, tip
 * and validation texts, taking the path tip from the linked uri. Two helpers answer later queries:
 * one resolves the language spec of a uri and one gets the storage of a relinked file.
 */
using System;
using System.Linq;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// Constructors and helpers of the command view models that PriviZaCommandVMs.cs calls and does not
  /// hold: the labels and tips of the command dialog, the command kinds to choose from, the language
  /// of a linked file and the storage of a relinked one.
  /// </summary>
  public abstract partial class CommandVMBase
  {
    protected CommandVMBase(IProject project, LanguageIdentity id, Uri uri, string langLabel) : base(project, id, uri, langLabel)
    {
      m_types = CreateTypes();
      // A null uri leaves the path tip empty, since InitTexts turns a null path into an empty
      // string.
      InitTexts(uri?.ToString());
    }

    protected CommandVMBase(IProject project, Code code, string langLabel) : base(project, code, langLabel)
    {
      m_types = CreateTypes();
      InitTexts(code.Uri?.ToString());
    }

    protected CommandVMBase(IProject project, ProjectCode code, string langLabel) : base(project, code, langLabel)
    {
      m_types = CreateTypes();
      InitTexts(code.Uri?.ToString());
    }

    /// <summary>
    /// One choice per PriviZaCommandKind member, in the order Enum.GetValues returns them (by
    /// underlying value), each labelled with the member's name.
    /// </summary>
    static ChoiceListAspect<CommandTypeChoice> CreateTypes() =>
      new ChoiceListAspect<CommandTypeChoice>(0,
        Enum.GetValues(typeof(PriviZaCommandKind)).Cast<PriviZaCommandKind>().Select(k => new CommandTypeChoice(k, k.ToString())));

    void InitTexts(string path)
    {
      m_description = string.Empty;
      m_helpUrlStr = string.Empty;
      m_imageText = "Icon"; m_imageTip = "Icon of the command";
      m_nameText = "Name"; m_nameTip = "Name of the command, typed at the prompt";
      m_descText = "Description"; m_descTip = "Description of the command";
      m_helpText = "Help"; m_helpTip = "Link to the help page of the command";
      m_excludeText = "Exclude"; m_excludeTip = "Keep the command out of the built plug-in";
      m_typesText = "Type"; m_typesTip = "How the command is registered";
      m_dnrText = "Do not repeat"; m_dnrTip = "The command is not repeated when Enter is pressed";
      m_pathText = "Path"; m_pathTip = path ?? string.Empty;
      m_nameInvalid = "Command name has characters that are not allowed";
      m_nameExists = "A command with this name already exists";
      m_descRequired = "Command description is required";
      m_descInvalid = "Command description may not contain double quotes";
      m_helpInvalid = "Help link is not a valid URL";
      // The public label properties get the same words as their fields, so both start out in
      // agreement.
      DescriptionLabelText = m_descText; HelpLabelText = m_helpText; TypesLabelText = m_typesText;
      ExcludedText = m_excludeText; DoNotRepeatText = m_dnrText; PathLabelText = m_pathText;
      // Called last, after every text and tip field above has been set.
      InitTips();
    }

    protected static bool TryQueryLanguageSpec(Uri uri, out LanguageSpec spec) => RhinoCode.Languages.TrySpecify(uri, out spec);

    protected bool TryGetRelinkStorage(out IStorage storage)
    {
      // Assigned first because the && skips TryGetStorage when IsRelinked is false, yet the out
      // value must still be set; the result is then false with a null storage.
      storage = null;
      return IsRelinked && m_uri.TryGetStorage(out storage);
    }
  }
}
