namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

/// <summary>
/// Contract for the panel that edits, packages, previews, tests and publishes a project, with its
/// own preferences and serialized state.
/// </summary>
public interface IPublisherAspect : IAspectWithPrefs,
                                    ISerializable {

  /// <summary>
  /// Returns the publisher state for publishing the given project.
  /// </summary>
  PublisherState AsPublisherOf(IProject project);

  /// <summary>
  /// Returns the publisher state for editing the given project rather than publishing it.
  /// </summary>
  PublisherState AsEditorOf(IProject project);

  /// Gets the title for the publishing process, in general
  string Title { get; }

  /// Gets whether there is a project in play
  bool HasProject { get; }

  /// Gets the project to publish or edit
  IProject Project { get; set; }

  /// Gets if the publisher is currently busy e.g. packaging or publishing
  bool IsBusy { get; }

  /// Gets if the publisher is currently modified
  bool IsModified { get; }

  /// Gets a value indicating if the website is currently connected (or published)
  bool IsWebConnected { get; }

  /// Gets a value indicating if the publisher can save the project
  bool CanSave { get; }

  /// Gets a value indicating if the publisher can package (or build) the project
  bool CanPackage { get; }

  /// Gets a value indicating if the publisher can preview the project
  bool CanPreview { get; }

  /// Gets a value indicating if the publisher can publish to a location 
  bool CanPublish { get; }

  /// Gets a value indicating if the publisher can test the project
  bool CanTest { get; }

  /// Gets or sets the container for the current package action to use in real time
  PackageAction PackageAction { get; set; }

  IBuildIdentityAspect Identity { get; }

  IBuildTargetsAspect Targets { get; }

  IBuildServersAspect Servers { get; }

  IBuildTestsAspect TestsPath { get; }

  IBuildPathAspect BuildPath { get; }

  /// <summary>
  /// Runs whichever action PackageAction currently holds.
  /// </summary>
  Task<Result> DoPackageAction();

  /// Packages (e.g. builds) the project for use by other tools / editors etc
  Task<Result> DoPackage();

  /// Starts a session editing the packaged project
  Task<Result> DoPreview();

  /// Starts a session testing the project
  Task<Result> DoTest();

  /// Publishes the packaged project to its site location
  Task<Result> DoPublish();

  /// Gets invoked after the project is tested
  event PublishEventHandler Tested;

  /// Gets invoked after the project is packaged
  event PublishEventHandler Packaged;

  /// Gets invoked after the project is published
  event PublishEventHandler Published;

  /// <summary>
  /// Stops the packaging or publishing that keeps IsBusy set.
  /// </summary>
  Task Cancel();

  /// <summary>
  /// Applies pending edits to the project without saving it.
  /// </summary>
  void ApplyChanges();

  /// <summary>
  /// Applies pending edits and then saves the project.
  /// </summary>
  void ApplyChangesAndSave();

  /// <summary>
  /// Starts tracking the site connection that IsWebConnected reports; pair each call with
  /// EndWatchingWebConnection.
  /// </summary>
  void BeginWatchingWebConnection();

  void EndWatchingWebConnection();

  // Project aspects

  bool HasTestsAspect { get; }

  /// <summary>
  /// Tests aspect for the project; check HasTestsAspect before use.
  /// </summary>
  ITestsAspect Tests { get; set; }

  IToggleCommand ToggleAuthorGroupCommand { get; set; }

  /// <summary>
  /// Commands that reset, paste and copy the project's unique id.
  /// </summary>
  ICommand ResetUniqueIdCommand { get; set; }

  ICommand PasteUniqueIdCommand { get; set; }

  ICommand CopyUniqueIdCommand { get; set; }

  ICommand EditAuthorsCommand { get; set; }

  // Logging Aspects

  MessageStack Messages { get; set; }
}
