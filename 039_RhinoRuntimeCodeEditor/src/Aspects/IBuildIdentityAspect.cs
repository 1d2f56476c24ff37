using System;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    //- models choice list and query items,
    public interface IBuildChoiceListAspect<T> : IChoiceListAspect<T>
    {
        /// <summary>
        /// Tip and Messages surface problems with the current choice or query.
        /// </summary>
        IMessageTipAspect Tip { get; }
        bool HasChoice { get; }
        bool IsQuerying { get; }
        bool IsModified { get; }

        MessageStack Messages { get; }
    }


    //- aspect to model required unique identity
    //- there is a limitation that the *new guid* option
    //  is behind checkbox.. i want two separate options
    //  out of clipboard and generate new.
    public interface IBuildUniqueId : ISafeInputStr<Guid>
    {
        /// <summary>
        /// Every build field carries IsRequiredStrict and IsModified; strict fields must be filled
        /// before publishing.
        /// </summary>
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }
    }

    //- image set is exactly a set of icons in different resolutions,
    //- every svg is for a resolution as the name suggests exactly,
    //  for unknown svg the group will try to determine it from path.
    public interface IBuildImageSet : ISafeInput<SvgSet>
    {
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }
    }

    //- models required name that is used to display identity,
    public interface IBuildName : ISafeInput<string>
    {
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }
    }

    //- models required descriptions that is shown to user in code literal,
    public interface IBuildDesc : ISafeInput<string>
    {
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }
    }

    //- models additional descriptive tags,
    public interface IBuildTags : ISafeInput<string>
    {
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }
    }

    //- models required documents url,
    public interface IBuildUrl : ISafeInputStr<Uri> 
    {
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }
    }

    //- models required runtime version model,
    public interface IBuildVersion : ISafeInput<ProjectVersion>
    {
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }

        /// <summary>
        /// The package version is derived from the project version, with IsBeta marking a
        /// prerelease.
        /// </summary>
        PackageVersion PackageVersion { get; }

        bool IsBeta { get; set; }

        /// <summary>
        /// Each part has its own error flag, so one bad number can be shown beside its field.
        /// </summary>
        bool HasMajorError { get; }
        bool HasMinorError { get; }
        bool HasPatchError { get; }

        /// <summary>
        /// Parts are edited as strings so bad input can be held and flagged, not rejected.
        /// </summary>
        string MajorStr { get; set; }
        string MinorStr { get; set; }
        string PatchStr { get; set; }
    }

    /// <summary>
    /// The names given are the serialized values of each option.
    /// </summary>
    public enum EnumerateProjectKind
    {
        [EnumValueName("include")]
        Include,
        [EnumValueName("exclude")]
        Exclude,
        [EnumValueName("only")]
        Only
    }

    /// <summary>
    /// Sets what a published package keeps unchanged.
    /// </summary>
    public enum FreezePolicy
    {
        None,
        CodeOnly,
        CodeAndGroup,
    }

    //- handy choice list of available package servers
    public interface IBuildServersAspect : IBuildChoiceListAspect<ProjectPackageServer>
    {
        /// <summary>
        /// Tells whether the chosen server supports authentication.
        /// </summary>
        bool CanAuth { get; }
    }

    public interface IBuildAuthorsEditorAspect : IChoiceListAspect<BuildAuthorFields>
    {
        ITipAspect Tip { get; }

        string Title { get; }

        void AddNew();
        void RemoveCurrent();

        void Remove(BuildAuthorFields author);

        /// <summary>
        /// Edits are staged until applied, and SkipChanges throws them away.
        /// </summary>
        void ApplyChanges();
        void SkipChanges();
    }

    public interface IBuildAuthorsAspect : IChoiceListAspect<BuildAuthor>
    {
        bool IsRequiredStrict { get; set; }

        bool IsModified { get; }
        
        /// <summary>
        /// Grouping applies only when CanGroup is true.
        /// </summary>
        bool IsGroup { get; set; }

        bool CanGroup { get;  }

        IPublishersList KnownPublishers { get; }

        /// <summary>
        /// Overall validity of the author list.
        /// </summary>
        Result Status { get; }

        IMessageTipAspect Tip { get; }

        IBuildAuthorsEditorAspect Editor { get; }

        MessageStack Messages { get; }
    }

    //- models license field of Rhino NuGet package.
    public interface IBuildLicense : ISafeInput<string>
    {
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }
    }

    //- models copyright field of Rhino NuGet packages
    public interface IBuildCopyright : ISafeInput<string>
    {
        bool IsRequiredStrict { get; set; }
        bool IsModified { get; }

        void SetDefaultMessage();
    }

    //- models a view of toolbox settings for shared code packages
    public interface IBuildIdentityAspect : IAspect
    {
        bool HasIdentity { get; }

        bool IsRequiredStrict { get; set; }
        /// <summary>
        /// Returns the strict flags to their defaults.
        /// </summary>
        void ResetRequiredStrict();
        bool IsModified { get; }

        IBuildUniqueId UniqueId { get; }
        IBuildImageSet ImageSet { get; }
        IBuildName Name { get; }
        IBuildDesc Description { get; }
        IBuildTags Tags { get; }
        
        IBuildVersion Version { get; }
        IBuildAuthorsAspect Authors { get; }
        IBuildCopyright Copyright { get; }
        IBuildLicense License { get; }
        IBuildUrl Url { get; }

        /// <summary>
        /// Collects messages from all identity fields.
        /// </summary>
        MessageStack Messages { get; }
    }

    //- handy view of any input that has user-picked path that may be relative
    public interface IBuildPathSelectAspect : ISafeInput<string>
    {
        bool IsModified { get; }

        bool HasPath { get; }
        /// <summary>
        /// A path can be set yet not reachable, so check both before use.
        /// </summary>
        bool HasReachablePath { get; }

        /// <summary>
        /// Relative paths are resolved to an absolute uri; false when that fails.
        /// </summary>
        bool TryGetAbsoluteUri(out Uri absUri);

        void SelectPath<TParent>(TParent parent);
    }
}
