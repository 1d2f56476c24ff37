/*
 * Gathers small enums and one delegate used across the editor aspects. They cover packaging,
 * preview source, project item kinds, storage sync policies, question answers, scope item kinds,
 * testing state and filters, toggle kinds, connection status and query source.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public enum PackageAction
{
   JustPack,
   PackAndTest,
   PackAndPreview
}

public enum PreviewSource
{
   None,
   Script,
   Help
}
    
public enum ProjectItemKind
{
   Path,
   Code,
   Library,
   Resource,
   Libraries,
   Resources
}
    
public enum ProjectStorageSyncPolicy
{
   StoragePrevails,
   SourcePrevails
}

/// <summary>
/// Handlers receive the Result of a publish and return nothing.
/// </summary>
public delegate void PublishEventHandler(Result result);

public enum QuestionResponse
{
   Yes,
   No,
   Cancel
}
    
public enum ScopeItemKind
{
   Module,
   ModulePrivate,
   Frame,
   FramePrivate,
   MemberPrivate,
   Member,
   Expression
}

public enum StorageSyncPolicy
{
   FileTextPrevails,
   CodeTextPrevails
}

public enum TestingState
{
   Empty,
   Idle,
   Cancelling,
   Running,
   /// <summary>
   /// Refreshing is fixed at 11 instead of following Running at 3, so any code that stores or
   /// compares raw values must use 11.
   /// </summary>
   Refreshing = 11
}

public enum TestsFilterKind
{
   Passed,
   Failed,
   UnTested
}

public enum Toggle2Kind
{
   Default,
   Custom,
   Disabled
}

/// <summary>
/// Unlike Toggle2Kind, this kind splits the non-default state into Yes and No, matching a nullable
/// boolean toggle.
/// </summary>
public enum Toggle3Kind
{
   Default,
   Yes,
   No,
   Disabled,
}

public enum WebConnectionStatus
{
   NotChecked,
   NeedsAndHasConnection,
   NeedsAndNoConnection,
   NeedsNoConnection
}

public enum QuerySource
{
   None,
   Locals,
   Connection
}
