using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Display;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.Projects;

namespace RhinoCodePlatform.PriviZa.Projects;

/// <summary>
/// A <see cref="PriviZaComponentEditable"/> is a <see cref="PriviZaProjectCode"/> that can be edited by the user.
/// Editable means any part that can be edited by the user, including the code, name, icon, description, etc.
/// The only part that can't be edited is the language, since changing the language would change the code completely.
/// Editable code is not included in the project. The project is synchronized with the editable code. When the code is changed, the project is updated.
/// </summary>
public class PriviZaComponentEditable : PriviZaProjectCode
{
    protected readonly PriviZaComponentSourceEditable m_source;
    protected readonly IScriptArchive                 m_script;

    /// <summary>
    /// The language comes from the script archive in the constructor, so reading it always
    /// succeeds.
    /// </summary>
    public override Task<bool> TryReadLanguageSpecAsync()
    {
        return Task.FromResult(true);
    }

    public override bool TryReadLanguageSpec()
    {
        return true;
    }

    public new ImageSet Image
    {
        get => m_script.Image;
        set
        {
            // A null icon becomes the empty set instead of null. A new image starts with no
            // rendered bitmaps, because the vector form is rendered only when writing.
            var script = value is null ? ScriptImageSet.Empty : new ScriptImageSet(value, RenderedSet.Empty);

            // The base class and the script archive hold separate copies of the image. Both are
            // set so the displayed project code and the saved script stay in step.
            base.Image  = script;
            m_script.Image = script;
        }
    }
    
    public new string Title
    {
        get => base.Title;
        set
        {
            var title = value ?? string.Empty;

            // A null title is stored as empty in both places. The archive name is what gets
            // written back to the source.
            base.Title    = title;
            m_script.Name = title;
        }
    }
    
    public string Description
    {
        get => m_script.Description;
        set => m_script.Description = value ?? string.Empty;
    }
    
    public string Nickname
    {
        get => m_script.NickName;
        set => m_script.NickName = value ?? string.Empty;
    }
    
    public string SubCategory
    {
        get => m_script.SubCategory;
        set
        {
            var category = value ?? string.Empty;
            // Blank or whitespace-only values fall back to "Default", so the subcategory is never
            // empty.
            m_script.SubCategory = string.IsNullOrWhiteSpace(category) 
                                       ? "Default" 
                                       : category;
        }
    }

    public ScriptExposure ScriptExposure
    {
        get => m_script.Exposure;
        set
        {
            m_script.Exposure = value;
            // The base exposure is derived again from the stored script value so the two always
            // agree.
            Exposure          = GetExposureFrom(m_script.Exposure);
        }
    }
    
    /// <summary>
    /// Gets a value indicating whether AdditionalMenuAPI is supported by the editable project code.
    /// This is not the same as <see cref="HasAdditionalMenuAPI"/>, `true` means
    /// the code has AdditionalMenuAPI and it is supported. `false` means no support or no AdditionalMenuAPI.
    /// </summary>
    public bool IsAdditionalMenuAPISupported { get; protected set; }

    /// <summary>
    /// Gets whether the user code is has AdditionalMenuAPI.
    /// </summary>
    public bool HasAdditionalMenuAPI => m_script.Text.Contains("AppendAdditionalMenuItems");

    // R8 is the first release with this feature.
    protected static readonly HostVersionSpec s_anyRhino                   = new HostVersionSpec(8);
    protected static readonly HostVersionSpec s_rhinoWithAdditionalMenuAPI = new HostVersionSpec(8, 13);

    public override Code CreateCode()
    {
        // The source builds fresh code on every call. The id is copied over so the result keeps
        // this component's identity.
        var code = m_source.CreateCode();
        code.Id = Id;
        return code;
    }

    public PriviZaComponentEditable(PriviZaComponentSourceEditable source, IScriptArchive script) :
        base(source)
    {
        m_source = source;
        m_script = script;

        Id          = script.Id;
        LanguageSpec = script.LanguageSpec;
        Text         = script.Text;
        Uri          = script.Base;
        Exposure     = GetExposureFrom(script.Exposure);
        
        IsContextual = script.IsContextual;
        
        // The base image and title are set directly because the overriding setters here would also
        // write the same values back into the archive.
        base.Image = script.Image;
        base.Title = script.Name;
    }

    /// <summary>
    /// Sets whether the code is supported by the <paramref name="project"/> settings.
    /// </summary>
    /// <param name="project">The project being used to build the code.</param>
    public void SetSupported(PriviZaProject project)
    {
        var host                           = project.Settings.PackageBuild.Host.Version;
        // The comparison is against 8.13, so any host from 8.13 upward counts as supporting
        // AdditionalMenuAPI.
        IsAdditionalMenuAPISupported = host >= s_rhinoWithAdditionalMenuAPI;

        var gHReady = host == s_anyRhino;
        var hasAdditionalMenuAPI = HasAdditionalMenuAPI;
        
        // Code that uses AdditionalMenuAPI is still allowed when the host is exactly version 8
        // with no minor. Otherwise it needs 8.13 or later, or the component is marked unsupported.
        var disableAdditionalMenuAPI = hasAdditionalMenuAPI && !IsAdditionalMenuAPISupported && !gHReady;

        var supported = project.GetSupportedComponentSpecs().Matches(LanguageSpec) && !disableAdditionalMenuAPI;
        SetSupported(supported);
    }

    public void OnEdited()
    {
        m_source.SetScriptData(m_script);
        m_source.OnEdited();
    }

    /// <summary>
    /// Any exposure other than primary or obscure maps to Secondary.
    /// </summary>
    protected static ProjectCodeExposure GetExposureFrom(ScriptExposure exposure) => exposure switch
                                                                                     {
                                                                                         ScriptExposure.Level1 => ProjectCodeExposure.Public,
                                                                                         ScriptExposure.Excluded => ProjectCodeExposure.Hide,
                                                                                         _                      => ProjectCodeExposure.Default
                                                                                     };
}
