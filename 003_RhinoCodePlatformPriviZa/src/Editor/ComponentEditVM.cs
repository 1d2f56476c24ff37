/*
 * Edits a script component's metadata (icon, name, nickname, description, subcategory, exposure
 * level and exclusion) as a view model over a PriviZaComponentEditable, and writes the values back
 * in Apply. The constructor fills the label and tip texts, builds the tip objects, then seeds
 * nickname, description and exposure from the code and runs both validators, so CanApply is
 * correct before any edit. The NickName and Description setters turn null into an empty string,
 * raise change notifications and revalidate. Each validator pushes or pops an error on its tip's
 * message stack and returns the flag that CanApply reads.
 */
using System.Linq;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  public class ComponentEditVM : ProjectCodeVM
  {
    /// <summary>
    /// Built from a one-entry list holding the code's own subcategory; its CanApply is part of this
    /// model's CanApply.
    /// </summary>
    protected readonly ComponentSubCategoryVM m_subcats;

    /// <summary>
    /// Holds one choice for each of ScriptExposure Level1 to Level4. Excluded is not one of the
    /// choices; the Excluded property carries it instead.
    /// </summary>
    protected readonly ChoiceListAspect<ComponentExposureChoice> m_exposures;
    protected string m_imageText;
    protected string m_imageTip;
    protected string m_nameText;
    protected string m_nameTip;
    protected string m_nicknameText;
    protected string m_nicknameTip;
    protected string m_descText;
    protected string m_descTip;
    protected string m_exposureText;
    protected string m_exposureTip;

    protected string m_nameInvalid;
    protected string m_nicknameRequired;
    protected string m_descRequired;
    protected string m_descInvalid;
    protected string m_excludeText;
    protected string m_excludeTip;

    /// <summary>
    /// Never null, because the constructor and the setters replace null with an empty string, so
    /// the validators can read these directly.
    /// </summary>
    protected string m_nickname;
    protected string m_description;
    /// <summary>
    /// Cached results of the last validation, which CanApply reads; only OnNickNameChanged and
    /// OnDescriptionChanged refresh them.
    /// </summary>
    protected bool m_nickNameValid;
    protected bool m_descValid;


    public ComponentEditVM(IProject project, PriviZaComponentEditable code, string langLabel) : base(project, code, langLabel)
    {
      m_imageText = "Icon"; m_imageTip = "Icon of the component";
      m_nameText = "Name"; m_nameTip = "Name of the component";
      m_nicknameText = NickNameLabelText = "Nickname"; m_nicknameTip = "Nickname shown on the component";
      m_descText = DescriptionLabelText = "Description"; m_descTip = "Description of the component";
      m_exposureText = ExposureLabelText = "Exposure"; m_exposureTip = "Where the component shows in its subcategory";
      m_excludeText = ExcludedText = "Exclude"; m_excludeTip = "Keep the component out of the built plug-in";
      m_nameInvalid = "Component name is not valid";
      m_nicknameRequired = "Component nickname is required";
      m_descRequired = "Component description is required";
      m_descInvalid = "Component description may not contain double quotes";

      ImageSetTip = new MessageTipVM(MessageKind.Information, m_imageText, m_imageTip);
      ExposureTip = new MessageTipVM(MessageKind.Information, m_exposureText, m_exposureTip);
      // Warning tips get a message stack so the validators can push and pop errors on them; the
      // information tips do not get one.
      NameTip = new MessageTipVM(MessageKind.Warning, m_nameText, m_nameTip).AddMessageStack();
      UriTip = MessageTipVM.Empty;
      NickNameTip = new MessageTipVM(MessageKind.Warning, m_nicknameText, m_nicknameTip).AddMessageStack();
      DescriptionTip = new MessageTipVM(MessageKind.Warning, m_descText, m_descTip).AddMessageStack();
      ExcludedTip = new TipVM(MessageKind.Information, m_excludeText, m_excludeTip);

      m_subcats = new ComponentSubCategoryVM(new[] { code.SubCategory }, code.SubCategory);
      // Must be built before GetExposure runs on the next line, because GetExposure searches this
      // list.
      m_exposures = new ChoiceListAspect<ComponentExposureChoice>(0,
        new[] { ScriptExposure.Level1, ScriptExposure.Level2, ScriptExposure.Level3, ScriptExposure.Level4 }.Select(e => new ComponentExposureChoice(e)));
      m_exposures.Current = GetExposure(code);
      m_nickname = code.Nickname ?? string.Empty;
      m_description = code.Description ?? string.Empty;
      // Validates the seeded values once, so a blank nickname or description already blocks
      // CanApply when the editor opens. The tips created above must exist first for the errors to
      // have somewhere to go.
      OnNickNameChanged();
      OnDescriptionChanged();
    }

    public override IMessageTipAspect ImageSetTip { get; protected set; }
    public override IMessageTipAspect ExposureTip { get; protected set; }

    public override IMessageTipAspect NameTip { get; protected set; }
    public override IMessageTipAspect UriTip { get; protected set; }
    public IMessageTipAspect NickNameTip { get; protected set; }
    public IMessageTipAspect DescriptionTip { get; protected set; }

    public ITipAspect ExcludedTip { get; protected set; }

    public override bool CanApply
    {
      // Example: nickname "Pt", description "Makes points" and an applicable subcategory leave the
      // result to the base check; a blank nickname makes it false whatever the rest says.
      get { return base.CanApply && m_nickNameValid && m_descValid && m_subcats.CanApply; }
    }

    public bool CanChooseExposure { get { return !Excluded; } }


    public string NickName
    {
      get
      {
        return m_nickname;
      }
      set
      {
        string newValue = value ?? string.Empty;
        // The comparison runs after null is mapped to empty, so setting null on an empty nickname
        // raises no notification and no revalidation.
        if (m_nickname != newValue)
        {
          m_nickname = newValue;
          OnPropertyChanged(nameof(NickName));
          OnNickNameChanged();
        }
      }
    }

    public string Description
    {
      get
      {
        return m_description;
      }
      set
      {
        string newValue = value ?? string.Empty;
        if (m_description != newValue)
        {
          m_description = newValue;
          OnPropertyChanged(nameof(Description));
          OnDescriptionChanged();
        }
      }
    }

    public bool Excluded
    {
      get
      {
        // Any exposure ordered at or above Private counts as excluded, not only Private itself.
        return ProjectCodeExposure.Private <= m_exposure;
      }
      set
      {
        // Clearing the flag always goes back to Default, not to any exposure that was set before.
        ProjectCodeExposure exposure = value ? ProjectCodeExposure.Private : ProjectCodeExposure.Default;
        if (m_exposure != exposure)
        {
          Exposure = exposure;
          OnPropertyChanged(nameof(Excluded));
          // CanChooseExposure is derived from Excluded, so it is announced together with it.
          OnPropertyChanged(nameof(CanChooseExposure));
        }
      }
    }

    public ComponentSubCategoryVM SubCategory { get { return m_subcats; } }
    public IChoiceListAspect<ComponentExposureChoice> Exposures { get { return m_exposures; } }

    public string NickNameLabelText { get; protected set; }
    public string DescriptionLabelText { get; protected set; }
    public string ExposureLabelText { get; protected set; }
    public string ExcludedText { get; protected set; }



    public override ProjectCode Apply()
    {
      PriviZaComponentEditable p = (PriviZaComponentEditable)m_code;
      p.Image = this.ImageSet;
      p.Title = this.Name;
      p.Nickname = this.NickName;
      p.Description = this.Description;
      p.SubCategory = this.SubCategory.Text;
      // The excluded state wins over the picked level. Otherwise the current Exposures choice is
      // written, so a level picked before excluding comes back once Excluded is cleared.
      p.ScriptExposure = Excluded ? ScriptExposure.Excluded : this.Exposures.Current.Exposure;
      // Called only after every field is set, so OnEdited sees the complete new state.
      p.OnEdited();

      return p;
    }

    protected override string GetNameMissingError()
    {
      return Rhino.UI.Localization.LocalizeString("Component name is required", 116);
    }

    protected override string GetNameUniqueError()
    {
      // Returning an empty string here and in GetRelinkedMessage gives no text for those cases.
      return string.Empty;
    }

    protected override string GetRelinkedMessage()
    {
      return string.Empty;
    }

    protected virtual bool CheckComponentNickName(string nickname)
    {
      if (string.IsNullOrWhiteSpace(nickname))
      {
        // Whitespace-only input counts as missing; for example "   " fails here. The error is
        // pushed under m_msgId, and valid input pops that same id.
        NickNameTip?.Messages?.Push(new Message(m_msgId, m_nicknameRequired, MessageKind.Error));
        return false;
      }

      NickNameTip?.Messages?.Pop(m_msgId);
      return true;
    }

    protected virtual bool CheckComponentDesc(string desc)
    {
      if (string.IsNullOrWhiteSpace(desc))
      {
        DescriptionTip?.Messages?.Push(new Message(m_msgId, m_descRequired, MessageKind.Error));
        return false;
      }

      // Example: the description Say "hi" passes the blank check but fails here because it
      // contains a double quote.
      if (desc.Contains("\""))
      {
        DescriptionTip?.Messages?.Push(new Message(m_msgId, m_descInvalid, MessageKind.Error));
        return false;
      }

      DescriptionTip?.Messages?.Pop(m_msgId);
      return true;
    }

    protected virtual void OnNickNameChanged()
    {
      m_nickNameValid = CheckComponentNickName(m_nickname);
      // CanApply is announced after every check, even when the flag did not change.
      OnPropertyChanged(nameof(CanApply));
    }

    protected virtual void OnDescriptionChanged()
    {
      m_descValid = CheckComponentDesc(m_description);
      OnPropertyChanged(nameof(CanApply));
    }

    protected ComponentExposureChoice GetExposure(PriviZaComponentEditable code)
    {
      // An excluded code has no matching level choice, so the first choice (Level1) is shown as
      // selected.
      if (ScriptExposure.Excluded == code.ScriptExposure)
        return m_exposures.First();

      // First throws InvalidOperationException when the code's exposure matches none of the four
      // levels.
      return m_exposures.First((k) => k.Exposure == code.ScriptExposure);
    }


    void NotifyCanApplyChanged() {
      OnPropertyChanged(nameof(CanApply));

    }

  }
}
