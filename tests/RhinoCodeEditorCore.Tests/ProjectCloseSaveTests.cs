/*
 * Drives the project close and publish commands against DispatchProxy fakes. Each fake answers
 * every member of its interface through one function keyed on the member's name, so a test sets
 * only the members the command's path touches. The close theory counts Close and Store calls for
 * each answer to the save question. The publish test answers Yes to saving, returns no site from
 * the location dialog, and checks that the publisher aspect is never asked for. Fake is public and
 * is also used by KeyResetAndIdPromptTests.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditorCore.Tests;

public class ProjectCloseSaveTests
{
  // Closing a project with unsaved changes asks to save: "No" closes it without saving, "Cancel" keeps it open.
  [Theory]
  [InlineData(QuestionResponse.No, 1)]
  [InlineData(QuestionResponse.Cancel, 0)]
  public async Task CloseProject_NoClosesWithoutSaving_CancelKeepsItOpen(QuestionResponse answer, int closes)
  {
    // closed counts the aspect's Close calls and stored the project's Store calls; Store is
    // expected in neither case.
    int closed = 0, stored = 0;
    var project = Fake<IProject>.Of(m => { if (m.Name == "Store") stored++; return null; });
    // The Close arm increments the count before comparing, so it records the call and always
    // answers true.
    var projects = Fake<IProjectsAspect>.Of(m => m.Name switch
    {
      "get_Current" => project,
      "Close" => Task.FromResult(++closed > 0),
      _ => null
    });
    // Every question gets the theory's answer: No gives one close, Cancel gives none.
    var prompts = Fake<IPromptsAspect>.Of(m => m.Name == "PromptQuestionAsync" ? Task.FromResult(answer) : null);
    var editor = Fake<IMainEditor>.Of(m => m.Name == "get_Projects" ? projects : m.Name == "get_Prompts" ? prompts : null);

    await new CloseCommand(editor).Execute(null, CancellationToken.None);

    Assert.Equal(closes, closed);
    Assert.Equal(0, stored);
  }

  // Publishing saves the project first: backing out of the location dialog of a project never saved stops publishing.
  [Fact]
  public async Task PublishProject_SaveLocationCanceled_DoesNotPublish()
  {
    // Every member of this project answers its type's default: null for references, false or zero
    // for value types.
    var project = Fake<IProject>.Of(m => null);
    var projects = Fake<IProjectsAspect>.Of(m => m.Name == "get_Current" ? project : null);
    // Yes to saving, then a null site, as when the location dialog is backed out of.
    var prompts = Fake<IPromptsAspect>.Of(m => m.Name == "PromptQuestionAsync" ? Task.FromResult(QuestionResponse.Yes)
      : m.Name == "SelectStorageSite" ? Task.FromResult<IStorageSite>(null) : null);
    // Messages gets a real stack rather than null.
    var messages = new Rhino.Runtime.Code.Editor.Models.MessageStack();
    var editor = Fake<IMainEditor>.Of(m => m.Name switch
    { "get_Projects" => projects, "get_Prompts" => prompts, "get_Messages" => messages, _ => null });

    var command = new PublishCommand(editor);
    await command.Execute(null, CancellationToken.None);

    // Published is set only in GetPublisherAspect, so false means the command stopped before it
    // asked for the publisher aspect.
    Assert.False(command.Published);
  }

  /// <summary>
  /// Its text and theme overrides return empty strings or null; what the test checks comes from the
  /// base command.
  /// </summary>
  sealed class CloseCommand : ProjectCloseCommand<IMainEditor, object>
  {
    public CloseCommand(IMainEditor editor) => m_editor = editor;
    protected override StorageSiteTheme GetStorageSiteTheme() => null;
    protected override string GetSaveExpiredPromptQuestion(IProject project) => "";
    protected override string GetSaveExpiredPromptCaption(IProject project) => "";
    protected override string GetSaveDeletedPromptQuestion(IProject project) => "";
    protected override string GetSaveDeletedPromptCaption(IProject project) => "";
    protected override string GetSitePrompt(IProject project) => "";
    protected override string GetSavePrompt(IProject project) => "";
    protected override string GetSavePromptQuestion(IProject project) => "";
    protected override string GetSavePromptCaption(IProject project) => "";
    protected override string GetErrorMessage() => "";
  }

  /// <summary>
  /// Every factory returns null; only GetPublisherAspect records that it was reached.
  /// </summary>
  sealed class PublishCommand : ProjectPublishCommand<IMainEditor, object, IPublisherAspect, IEditorDialog>
  {
    public bool Published;
    public PublishCommand(IMainEditor editor) => m_editor = editor;
    protected override bool IsFocusingOnTests() => false;
    protected override void FocusOnTests() { }
    protected override IPublisherAspect GetPublisherAspect(IMainEditor editor) { Published = true; return null; }
    protected override IEditorCommand CreateIdResetCommand(IPublisherAspect aspect) => null;
    protected override IEditorCommand CreateIdPasteCommand(IPublisherAspect aspect) => null;
    protected override IEditorCommand CreateIdCopyCommand(IPublisherAspect aspect) => null;
    protected override IEditorToggleCommand CreateToggleAuthorGroupCommand(IPublisherAspect aspect) => null;
    protected override IEditorCommand CreateAuthorsEditCommand(IPublisherAspect aspect) => null;
    protected override IEditorDialog BeginDialog(object parent, IPublisherAspect aspect) => null;
    protected override string GetSkipPromptMessage() => "";
    protected override string GetSkipPromptCaption() => "";
    protected override string GetTestInspectPromptMessage() => "";
    protected override string GetTestInspectPromptCaption() => "";
    protected override StorageSiteTheme GetStorageSiteTheme() => null;
    protected override string GetSaveExpiredPromptQuestion(IProject project) => "";
    protected override string GetSaveExpiredPromptCaption(IProject project) => "";
    protected override string GetSaveDeletedPromptQuestion(IProject project) => "";
    protected override string GetSaveDeletedPromptCaption(IProject project) => "";
    protected override string GetSitePrompt(IProject project) => "";
    protected override string GetSavePrompt(IProject project) => "";
    protected override string GetSavePromptQuestion(IProject project) => "";
    protected override string GetSavePromptCaption(IProject project) => "";
    protected override string GetErrorMessage() => "";
  }

  // An interface whose members answer through one function; others give their type's default.
  public class Fake<T> : DispatchProxy
  {
    /// <summary>
    /// Set once by Of right after the proxy is created; Invoke calls it for each member call.
    /// </summary>
    Func<MethodInfo, object> m_answer;

    public static T Of(Func<MethodInfo, object> answer)
    {
      // Create needs T to be an interface; it returns a T, so the cast goes through object to
      // reach the Fake instance and its field.
      var fake = DispatchProxy.Create<T, Fake<T>>();
      ((Fake<T>)(object)fake).m_answer = answer;
      return fake;
    }

    /// <summary>
    /// A null answer becomes the return type's default for value types other than void: a bool
    /// member gives false, an int gives 0. Reference types, Task included, stay null.
    /// </summary>
    protected override object Invoke(MethodInfo method, object[] args)
      => m_answer(method) ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
  }
}
