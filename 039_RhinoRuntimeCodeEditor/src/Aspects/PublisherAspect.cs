/*
 * Runs a project's package, preview, test and publish workflow and presents five build sub-aspects
 * (identity, targets, servers, path, tests) as one bindable model. The constructor gets each
 * sub-aspect from an abstract factory and binds its change notifications, so IsModified, CanSave,
 * CanPackage, CanTest and PackageAction are re-raised here and each new Project is pushed into
 * every sub-aspect. Each Do* action draws a token, waits for the previously stored task through
 * TryAwaitReady, stores its own task in m_prevTask and raises a matching event, so overlapping
 * calls run one after another. Status text goes into a MessageStack keyed by three Guids, so each
 * kind of message replaces or pops its own entry. Subclasses supply every user-facing string, the
 * progress reporters and the InvokeEvent used to apply connection changes.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    public abstract class PublisherAspect
        : AspectWithPrefs,
            IPublisherAspect,
            ISerializable
    {
        /// <summary>
        /// Supplies the EditorHost passed to each Package, Preview and Publish call on the project.
        /// </summary>
        protected readonly LaunchConfigs m_configs;
        protected readonly BuildIdentityAspect m_buildIdentity;
        protected readonly BuildTargetsAspect m_buildTargets;
        protected readonly BuildServersAspect m_buildServers;
        protected readonly BuildTestsAspect m_buildTests;
        protected readonly BuildPathAspect m_buildPath;
        /// <summary>
        /// Message keys: m_webMsgId tags the web-required warning, m_queryMsgId tags target and
        /// server query progress, and m_msgId is shared by all save, build, preview, test and
        /// publish messages, so every operation's status lands under one key.
        /// </summary>
        protected readonly Guid m_webMsgId = Guid.NewGuid();
        protected readonly Guid m_queryMsgId = Guid.NewGuid();
        protected readonly Guid m_msgId = Guid.NewGuid();
        /// <summary>
        /// Each Do* action draws its token here through NextToken, and Cancel forwards to this
        /// source.
        /// </summary>
        protected readonly AutoTokenSource m_taskTokens = new AutoTokenSource();

        /// <summary>
        /// True only while the Project setter raises its notifications; the tests-path binding
        /// reads it so a project switch keeps an explicit package action instead of clearing it.
        /// </summary>
        protected bool m_isChangingProject;
        /// <summary>
        /// Set from the last DoPackage result; CanPreview and CanPublish read it, so preview and
        /// publish need a successful package first.
        /// </summary>
        protected bool m_hasPackage;
        protected bool m_isBusy;
        protected IProject m_project;
        /// <summary>
        /// Null means no explicit choice, so the PackageAction getter falls back to
        /// GetPreferredPackageAction.
        /// </summary>
        protected PackageAction? m_pkgAction;
        /// <summary>
        /// Starts as an already completed skipped result, so the first TryAwaitReady has nothing to
        /// wait for.
        /// </summary>
        protected Task<Result> m_prevTask = Task.FromResult(Result.Skip());
        protected IToggleCommand m_toggleAuthorGroup;
        protected ICommand m_resetUuidCmd;
        protected ICommand m_pasteUuidCmd;
        protected ICommand m_copyUuidCmd;
        protected ICommand m_editAuthsCmd;
        protected ITestsAspect m_tests;
        protected string m_title = string.Empty;
        protected MessageStack m_messages = new MessageStack();

        /// <summary>
        /// Starts as true and is updated only by EnsureInternetAccess.
        /// </summary>
        public bool IsWebConnected { get; protected set; } = true;

        public PublisherAspect(LaunchConfigs configs)
        {
            m_configs = configs;

            // These virtual factory calls run inside the base constructor, before any subclass
            // constructor body, so overrides cannot rely on state that the subclass sets there.
            m_buildIdentity = CreateBuildIdentityAspect();
            m_buildTargets = CreateBuildTargetsAspect();
            m_buildServers = CreateBuildServersAspect();
            m_buildPath = CreateBuildPathAspect();
            m_buildTests = CreateBuildTestsAspect();

            // Each sub-aspect is wired the same way: its IsModified re-raises IsModified, its
            // readiness flag re-raises CanSave, and a change of this Project is pushed into its
            // own Project.
            Bind(() => OnPropertyChanged(nameof(IsModified)), m_buildIdentity, nameof(IBuildIdentityAspect.IsModified));
            Bind(() => OnPropertyChanged(nameof(CanSave)), m_buildIdentity, nameof(IBuildIdentityAspect.HasIdentity));
            Bind<IProject>(p => m_buildIdentity.Project = p, this, nameof(Project));

            Bind(() => OnPropertyChanged(nameof(IsModified)), m_buildTargets, nameof(m_buildTargets.IsModified));
            Bind(() => OnPropertyChanged(nameof(CanSave)), m_buildTargets, nameof(m_buildTargets.HasChoice));
            // Targets and servers also report background queries, which OnQueryingChanged turns
            // into a refreshing progress message under m_queryMsgId.
            Bind<bool>(q => OnQueryingChanged(q, GetTargetsQueryProgressMessage()), m_buildTargets, nameof(m_buildTargets.IsQuerying));
            Bind<IProject>(p => m_buildTargets.Project = p, this, nameof(Project));

            Bind(() => OnPropertyChanged(nameof(IsModified)), m_buildServers, nameof(m_buildServers.IsModified));
            Bind(() => OnPropertyChanged(nameof(CanSave)), m_buildServers, nameof(m_buildServers.HasChoice));
            Bind<bool>(q => OnQueryingChanged(q, GetServersQueryProgressMessage()), m_buildServers, nameof(m_buildServers.IsQuerying));
            Bind<IProject>(p => m_buildServers.Project = p, this, nameof(Project));

            Bind(() => OnPropertyChanged(nameof(IsModified)), m_buildPath, nameof(m_buildPath.IsModified));
            Bind(() => OnPropertyChanged(nameof(CanSave)), m_buildPath, nameof(m_buildPath.HasPath));
            Bind<IProject>(p => m_buildPath.Project = p, this, nameof(Project));

            Bind(() => OnPropertyChanged(nameof(IsModified)), m_buildTests, nameof(m_buildTests.IsModified));
            // When the tests path changes, an explicit package action is dropped unless a project
            // switch caused the change; CanTest and PackageAction are then re-raised so the
            // default can move between JustPack and PackAndTest.
            Bind(() =>
            {
                m_pkgAction = m_isChangingProject ? m_pkgAction : null;
                OnPropertyChanged(nameof(CanTest));
                OnPropertyChanged(nameof(PackageAction));
            }, m_buildTests, nameof(m_buildTests.HasPath));
            Bind<IProject>(p => m_buildTests.Project = p, this, nameof(Project));

            // CanPackage is derived from CanSave, so it must be re-raised whenever CanSave is.
            Bind(() => OnPropertyChanged(nameof(CanPackage)), this, nameof(CanSave));
        }

        #region Uris

        /// <summary>
        /// Each factory is called once, from the constructor.
        /// </summary>
        protected abstract BuildIdentityAspect CreateBuildIdentityAspect();
        protected abstract BuildTargetsAspect CreateBuildTargetsAspect();
        protected abstract BuildServersAspect CreateBuildServersAspect();
        protected abstract BuildTestsAspect CreateBuildTestsAspect();
        protected abstract BuildPathAspect CreateBuildPathAspect();

        /// <summary>
        /// The subclass supplies the reporter and every message text, so wording and progress
        /// display are decided outside this class.
        /// </summary>
        protected abstract ProgressReporter CreateProgressReporter(ProgressMessageKind kind);
        protected abstract string GetTargetsQueryProgressMessage();
        protected abstract string GetServersQueryProgressMessage();

        protected abstract string GetTestProgressMessage();
        protected abstract string GetTestSuccessMessage();
        protected abstract string GetTestErrorMessage();

        protected abstract string GetBuildProgressMessage(ProjectPackageBuild build);
        protected abstract string GetBuildSuccessMessage(ProjectPackageBuild build);
        protected abstract string GetBuildErrorMessage();

        protected abstract string GetPreviewProgressMessage(ProjectPackageBuild build);
        protected abstract string GetPreviewSuccessMessage(ProjectPackageBuild build);
        protected abstract string GetPreviewErrorMessage();

        protected abstract string GetPublishProgressMessage(ProjectPackageServer server);
        protected abstract string GetPublishSuccessMessage(ProjectPackageServer server);
        protected abstract string GetPublishErrorMessage();

        protected abstract string GetAuthErrorMessage();
        protected abstract string GetWebRequiredMessage();
        protected abstract string GetSavedSuccessMessage();
        protected abstract string GetSaveErrorMessage();
        /// <summary>
        /// EnsureInternetAccess routes its property updates through this, because after
        /// ConfigureAwait(false) it may resume on a thread-pool thread.
        /// </summary>
        protected abstract void InvokeEvent(Action action);

        public string Title
        {
            get => m_title;
            protected set
            {
                // Null is stored as empty, so Title never returns null and setting null over an
                // empty title raises nothing.
                var next = value ?? string.Empty;
                if (m_title != next)
                {
                    m_title = next;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        #endregion // Uris

        #region Changed events

        #region Packaged

        /// <summary>
        /// Raised with DoPackage's result only after packaging actually ran; early Skip returns
        /// raise no event, and the same holds for the three events below.
        /// </summary>
        public event PublishEventHandler Packaged;

        #endregion // Packaged

        #region Previewed

        public event PublishEventHandler Previewed;

        #endregion // Previewed

        #region Tested

        public event PublishEventHandler Tested;

        #endregion // Tested

        #region Published

        public event PublishEventHandler Published;
        #endregion // Published

        #endregion // Changed events

        #region Actions

        /// <summary>
        /// Steps are chained by PackageAction order: JustPack stops after packaging, any larger
        /// value also previews, and PackAndTest then tests. Each later step runs only if the step
        /// before succeeded. For example, with PackAndTest and a failed preview, the preview
        /// failure is returned and no test runs.
        /// </summary>
        public async Task<Result> DoPackageAction()
        {
            var result = await DoPackage();
            if (result.Success && PackageAction > PackageAction.JustPack)
            {
                result = await DoPreview();
                if (result.Success && PackageAction.PackAndTest == PackageAction)
                    return await DoTest();
            }
            return result;
        }

        /// <summary>
        /// Returns Skip without replacing m_prevTask when CanPackage is false or the project was
        /// cleared while waiting.
        /// </summary>
        public async Task<Result> DoPackage()
        {
            if (!CanPackage)
                return Result.Skip();

            var token = m_taskTokens.NextToken();
            // Waits for whichever action last stored itself in m_prevTask, so a package started
            // during a preview begins only after the preview ends.
            var awaitResult = await TryAwaitReady();
            if (awaitResult.Skipped)
                return awaitResult;

            // m_prevTask is replaced before the await, so an action started meanwhile waits for
            // this one.
            m_prevTask = AsyncPackage(m_project, token);
            var result = await m_prevTask;
            // Only a successful package enables preview and publish; a failed or skipped package
            // disables them again.
            m_hasPackage = result.Success;
            OnPropertyChanged(nameof(CanPreview));
            OnPropertyChanged(nameof(CanPublish));
            Packaged?.Invoke(result);
            return result;
        }

        public async Task<Result> DoPreview()
        {
            // CanPreview is true only after a successful DoPackage.
            if (!CanPreview)
                return Result.Skip();

            var token = m_taskTokens.NextToken();
            var awaitResult = await TryAwaitReady();
            if (awaitResult.Skipped)
                return awaitResult;

            m_prevTask = AsyncPreview(m_project, token);
            var result = await m_prevTask;
            Previewed?.Invoke(result);
            return result;
        }

        public async Task<Result> DoTest()
        {
            if (!CanTest)
                return Result.Skip();

            var token = m_taskTokens.NextToken();
            var awaitResult = await TryAwaitReady();
            if (awaitResult.Skipped)
                return awaitResult;

            m_prevTask = AsyncTest(m_project, token);
            var result = await m_prevTask;
            Tested?.Invoke(result);
            return result;
        }

        public async Task<Result> DoPublish()
        {
            // Needs both a successful package and IsWebConnected.
            if (!CanPublish)
                return Result.Skip();

            var token = m_taskTokens.NextToken();
            var awaitResult = await TryAwaitReady();
            if (awaitResult.Skipped)
                return awaitResult;

            m_prevTask = AsyncPublish(m_project, token);
            var result = await m_prevTask;
            Published?.Invoke(result);
            return result;
        }

        /// <summary>
        /// Running actions check the token after each awaited step and, once it is cancelled, pop
        /// their progress message and return Skip.
        /// </summary>
        public Task Cancel()
        {
            m_taskTokens.Cancel();
            return Task.CompletedTask;
        }

        #endregion // Actions

        public bool HasProject => !(m_project is null);

        public bool IsBusy
        {
            get => m_isBusy;
            protected set
            {
                // CanSave is re-raised too, because it requires !IsBusy, so save and package are
                // disabled while an action runs.
                if (m_isBusy != value)
                {
                    m_isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                    OnPropertyChanged(nameof(CanSave));
                }
            }
        }

        /// <summary>
        /// Gets if any of the aspects are modified and need to be saved.
        /// </summary>
        public bool IsModified => m_buildIdentity.IsModified
            || m_buildTargets.IsModified
            || m_buildServers.IsModified
            || m_buildPath.IsModified
            || m_buildTests.IsModified;

        /// <summary>
        /// The tests path is not part of this check, so a project can be saved and packaged without
        /// tests.
        /// </summary>
        public bool CanSave => HasProject
            && !IsBusy
            && m_buildIdentity.HasIdentity
            && m_buildTargets.HasChoice
            && m_buildServers.HasChoice
            && m_buildPath.HasPath;

        public bool CanPackage => HasProject
            && CanSave;

        public bool CanPreview => m_hasPackage;

        /// <summary>
        /// Publishing needs a package and a confirmed web connection; the flag changes only through
        /// EnsureInternetAccess.
        /// </summary>
        public bool CanPublish => m_hasPackage
            && IsWebConnected;

        /// <summary>
        /// Both a tests aspect and a tests path are required; either one alone leaves testing off.
        /// </summary>
        public bool CanTest => HasTestsAspect
            && TestsPath.HasPath;

        public IBuildIdentityAspect Identity => m_buildIdentity;

        /// <summary>
        /// The identity of the author currently chosen for the project; false when none (or only
        /// the empty placeholder) is chosen.
        /// </summary>
        public bool TryCreateIdentity(out PublisherIdentity identity)
        {
            // The null-conditional turns a missing current author into null, which then fails the
            // check below.
            identity = m_buildIdentity.Authors.Current?.Identity;
            if (identity is null || identity == PublisherIdentity.Empty || !identity.IsValid)
            {
                identity = null;
                return false;
            }
            return true;
        }

        public IBuildTargetsAspect Targets => m_buildTargets;

        public IBuildTestsAspect TestsPath => m_buildTests;

        public IBuildPathAspect BuildPath => m_buildPath;

        public IBuildServersAspect Servers => m_buildServers;

        public PackageAction PackageAction
        {
            // An explicit choice wins; otherwise the action is PackAndTest when tests can run,
            // else JustPack.
            get => m_pkgAction ?? GetPreferredPackageAction();
            set
            {
                // The numeric value is clamped into 0..2 before comparing, so 5 becomes 2 and -1
                // becomes 0.
                var next = (PackageAction)Math.Max(Math.Min((int)value, 2), 0);
                if (m_pkgAction != next)
                {
                    // The change test uses the clamped value before correction, so PackAndTest
                    // without CanTest is stored as JustPack and still raises a change
                    // notification.
                    m_pkgAction = GetCorrectPackageAction(next);
                    OnPropertyChanged(nameof(PackageAction));
                }
            }
        }

        public IProject Project
        {
            get => m_project;
            set
            {
                if (m_project == value)
                    return;

                try
                {
                    // The flag is true only while these notifications run, so the tests-path
                    // binding can tell a project switch from a user edit; finally clears it even
                    // if a handler throws.
                    m_isChangingProject = true;
                    m_project = value;
                    OnPropertyChanged(nameof(Project));
                    OnPropertyChanged(nameof(HasProject));
                    OnPropertyChanged(nameof(CanSave));
                }
                finally
                {
                    m_isChangingProject = false;
                }
            }
        }

        public MessageStack Messages
        {
            get => m_messages;
            set
            {
                if (m_messages == value)
                    return;
                // Null is replaced with a new empty stack, so Messages never returns null.
                m_messages = value ?? new MessageStack();
                OnPropertyChanged(nameof(Messages));
            }
        }

        /// <summary>
        /// The two factories differ only in the flag passed to PublisherState: true here, false in
        /// AsEditorOf.
        /// </summary>
        public PublisherState AsPublisherOf(IProject project)
            => new PublisherState(this, project, true);

        public PublisherState AsEditorOf(IProject project)
            => new PublisherState(this, project, false);

        public bool HasTestsAspect
        {
            get => m_tests != null;
        }

        public ITestsAspect Tests
        {
            get => m_tests;
            set
            {
                if (m_tests == value)
                    return;
                m_tests = value;
                // A different tests aspect can change CanTest, so an explicit package action is
                // dropped and PackageAction falls back to the preferred default.
                m_pkgAction = null;
                OnPropertyChanged(nameof(Tests));
                OnPropertyChanged(nameof(HasTestsAspect));
                OnPropertyChanged(nameof(CanTest));
                OnPropertyChanged(nameof(PackageAction));
            }
        }

        /// <summary>
        /// This class only stores and exposes the command properties below and raises their change
        /// notifications; it never runs them.
        /// </summary>
        public IToggleCommand ToggleAuthorGroupCommand
        {
            get => m_toggleAuthorGroup;
            set
            {
                if (m_toggleAuthorGroup == value)
                    return;
                m_toggleAuthorGroup = value;
                OnPropertyChanged(nameof(ToggleAuthorGroupCommand));
            }
        }

        public ICommand ResetUniqueIdCommand
        {
            get => m_resetUuidCmd;
            set
            {
                if (m_resetUuidCmd == value)
                    return;
                m_resetUuidCmd = value;
                OnPropertyChanged(nameof(ResetUniqueIdCommand));
            }
        }

        public ICommand PasteUniqueIdCommand
        {
            get => m_pasteUuidCmd;
            set
            {
                if (m_pasteUuidCmd == value)
                    return;
                m_pasteUuidCmd = value;
                OnPropertyChanged(nameof(PasteUniqueIdCommand));
            }
        }

        public ICommand CopyUniqueIdCommand
        {
            get => m_copyUuidCmd;
            set
            {
                if (m_copyUuidCmd == value)
                    return;
                m_copyUuidCmd = value;
                OnPropertyChanged(nameof(CopyUniqueIdCommand));
            }
        }

        public ICommand EditAuthorsCommand
        {
            get => m_editAuthsCmd;
            set
            {
                if (m_editAuthsCmd == value)
                    return;
                m_editAuthsCmd = value;
                OnPropertyChanged(nameof(EditAuthorsCommand));
            }
        }

        /// <summary>
        /// Pushes each sub-aspect's pending edits in identity, targets, servers, tests, path order.
        /// Nothing is stored here; the callers call Store afterwards.
        /// </summary>
        public void ApplyChanges()
        {
            m_buildIdentity.Apply();
            m_buildTargets.Apply();
            m_buildServers.Apply();
            m_buildTests.Apply();
            m_buildPath.Apply();
        }

        public void ApplyChangesAndSave()
        {
            // With no project there is nothing to save, so it returns without a message.
            var proj = m_project;
            if (proj is null)
                return;

            try
            {
                ApplyChanges();
                proj.Store();
                OnCurrentProjectSaved();
            }
            catch (ProjectReadOnlyStorageException error)
            {
                RhinoCode.Logger.Error($"Error applying project changes (save) | {error}");
                Messages.Push(new Message(m_msgId, GetSaveErrorMessage(), MessageKind.Error));
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error($"Error applying project changes | {error}");
                Messages.Push(new Message(m_msgId, GetSaveErrorMessage(), MessageKind.Error));
            }
        }

        public void BeginWatchingWebConnection()
        {
            // Checks once now, then again on each availability change. The event is static, so the
            // subscription holds this instance until EndWatchingWebConnection removes it.
            EnsureInternetAccess();
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        public void EndWatchingWebConnection()
            => NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;

        protected async Task<Result> TryAwaitReady()
        {
            // Waits for the previous action through AwaitCancel, then skips if the project was
            // cleared during the wait.
            await m_prevTask.AwaitCancel();
            if (m_project is null)
                return Result.Skip();
            return Result.Ok;
        }

        /// <summary>
        /// Applies and stores pending edits before building, so the package is built from the saved
        /// project. Each exception type maps to a message and a Fail result, and finally always
        /// completes the reporter and clears IsBusy.
        /// </summary>
        protected async Task<Result> AsyncPackage(IProject project, CancellationToken token)
        {
            var reporter = CreateProgressReporter(ProgressMessageKind.Building);
            try
            {
                IsBusy = true;
                ApplyChanges();
                project.Store();
                return await AsyncPackage(project, reporter, token);
            }
            catch (ProjectReadOnlyStorageException error)
            {
                RhinoCode.Logger.Error($"Error building project (store) | {error}");
                var text = GetSaveErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            catch (ProjectBuildException error)
            {
                RhinoCode.Logger.Error($"Error building project (build) | {error}");
                var text = GetBuildErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error($"Error building project (unexpected) | {error}");
                var text = GetBuildErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            finally
            {
                reporter.Report(ProgressReport.Complete);
                IsBusy = false;
            }
        }

        protected async Task<Result> AsyncPackage(IProject project, ProgressReporter reporter, CancellationToken token)
        {
            // The build is made for the currently chosen target; its progress message shares
            // m_msgId with the later success message.
            m_buildPath.EnsurePath();
            var build = m_buildTargets.Current;
            Messages.Push(new ProgressMessage(m_msgId, GetBuildProgressMessage(build), ProgressMessageKind.Building));

            // Task.Run moves the synchronous Package call off the calling thread. The token is
            // checked again after it returns, and a cancelled run pops the progress message and
            // returns Skip instead of pushing success.
            await Task.Run(() => project.Package(m_configs.EditorHost, build, reporter), token);
            if (token.IsCancellationRequested)
            {
                Messages.Pop(m_msgId);
                return Result.Skip();
            }

            Messages.Push(new Message(m_msgId, GetBuildSuccessMessage(build), MessageKind.Ok));
            return Result.Ok;
        }

        /// <summary>
        /// Same wrapper shape as AsyncPackage, but it neither applies nor stores changes, because
        /// preview works on the package that already exists.
        /// </summary>
        protected async Task<Result> AsyncPreview(IProject project, CancellationToken token)
        {
            var reporter = CreateProgressReporter(ProgressMessageKind.Previewing);
            try
            {
                IsBusy = true;
                return await AsyncPreview(project, reporter, token);
            }
            catch (ProjectPreviewException error)
            {
                RhinoCode.Logger.Error($"Error previewing project | {error}");
                var text = GetPreviewErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error($"Error previewing project (unexpected) | {error}");
                var text = GetPreviewErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            finally
            {
                reporter.Report(ProgressReport.Complete);
                IsBusy = false;
            }
        }

        protected async Task<Result> AsyncPreview(IProject project, ProgressReporter reporter, CancellationToken token)
        {
            try
            {
                IsBusy = true;
                var build = m_buildTargets.Current;
                // Preview runs synchronously on the calling thread; the progress message is popped
                // before the success message is pushed under the same key.
                Messages.Push(new ProgressMessage(m_msgId, GetPreviewProgressMessage(build), ProgressMessageKind.Building));
                project.Preview(m_configs.EditorHost, build, reporter);
                Messages.Pop(m_msgId);
                Messages.Push(new Message(m_msgId, GetPreviewSuccessMessage(build), MessageKind.Ok));
                return Result.Ok;
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error($"Error publishing project (unexpected) | {error}");
                var text = GetPreviewErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Storage failures report the save-error text and publish failures the publish-error text;
        /// both return Fail.
        /// </summary>
        protected async Task<Result> AsyncPublish(IProject project, CancellationToken token)
        {
            var reporter = CreateProgressReporter(ProgressMessageKind.Publishing);
            try
            {
                IsBusy = true;
                return await AsyncPublish(project, reporter, token);
            }
            catch (ProjectReadOnlyStorageException error)
            {
                RhinoCode.Logger.Error($"Error publishing project (store) | {error}");
                var text = GetSaveErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            catch (ProjectPublishException error)
            {
                RhinoCode.Logger.Error($"Error publishing project (publish) | {error}");
                var text = GetPublishErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error($"Error publishing project (unexpected) | {error}");
                var text = GetPublishErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            finally
            {
                reporter.Report(ProgressReport.Complete);
                IsBusy = false;
            }
        }

        protected async Task<Result> AsyncTest(IProject project, CancellationToken token)
        {
            // The reporter is created before IsBusy is set, so the finally block can always
            // complete it.
            var reporter = CreateProgressReporter(ProgressMessageKind.Building);

            try
            {
                IsBusy = true;
                return await AsyncTest(project, reporter, token);
            }
            catch (ProjectReadOnlyStorageException error)
            {
                RhinoCode.Logger.Error($"Error testing project (store) | {error}");
                var text = GetSaveErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error($"Error testing project (unexpected) | {error}");
                var text = GetTestErrorMessage();
                Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                return Result.Fail(text);
            }
            finally
            {
                reporter.Report(ProgressReport.Complete);
                IsBusy = false;
            }
        }

        protected async Task<Result> AsyncTest(IProject _1, ProgressReporter reporter, CancellationToken token)
        {
            // A missing tests path, a missing tests aspect or an unresolvable absolute uri counts
            // as success, so a PackAndTest chain without tests still ends Ok.
            if (!m_buildTests.HasPath)
                return Result.Ok;

            if (!(m_tests is ITestsAspect tests))
                return Result.Ok;

            if (!m_buildTests.TryGetAbsoluteUri(out var uri))
                return Result.Ok;

            Messages.Push(new ProgressMessage(m_msgId, GetTestProgressMessage(), ProgressMessageKind.RunningTests));

            // Cancellation is checked after opening and again after running; either check pops the
            // progress message and returns Skip.
            await tests.Open(uri);
            if (token.IsCancellationRequested)
            {
                Messages.Pop(m_msgId);
                return Result.Skip();
            }

            await tests.Run(reporter, token);
            if (token.IsCancellationRequested)
            {
                Messages.Pop(m_msgId);
                return Result.Skip();
            }

            // Errors push an error message, while failed test results alone only pop the progress
            // message; both cases return Fail with the test-error text.
            if (tests.HasErrors || tests.HasFailedResults)
            {
                var text = GetTestErrorMessage();
                if (tests.HasErrors)
                    Messages.Push(new Message(m_msgId, text, MessageKind.Error));
                else
                    Messages.Pop(m_msgId);
                return Result.Fail(text);
            }

            Messages.Push(new Message(m_msgId, GetTestSuccessMessage(), MessageKind.Ok));
            return Result.Ok;
        }

        protected async Task<Result> AsyncPublish(IProject project, ProgressReporter reporter, CancellationToken token)
        {
            var build = m_buildTargets.Current;
            var server = m_buildServers.Current;

            // Authenticates only when the server asks for it. A failed login pushes an error but
            // returns Skip rather than Fail, so Published receives a skipped result.
            if (server.NeedsAuth)
            {
                if (!await server.TryAuthInto())
                {
                    Messages.Push(new Message(m_msgId, GetAuthErrorMessage(), MessageKind.Error));
                    return Result.Skip();
                }
            }

            Messages.Push(new ProgressMessage(m_msgId, GetPublishProgressMessage(server), ProgressMessageKind.Publishing));
            await project.Publish(m_configs.EditorHost, build, server, reporter);
            if (token.IsCancellationRequested)
            {
                // Auth is released on both the cancelled and the completed path before the message
                // stack is updated.
                await server.TryAuthOut();
                Messages.Pop(m_msgId);
                return Result.Skip();
            }

            await server.TryAuthOut();
            Messages.Push(new Message(m_msgId, GetPublishSuccessMessage(server), MessageKind.Ok));
            return Result.Ok;
        }

        protected PackageAction GetCorrectPackageAction(PackageAction kind)
        {
            // PackAndTest falls back to JustPack when tests cannot run; other values pass through
            // unchanged.
            if (PackageAction.PackAndTest == kind && !CanTest)
                return PackageAction.JustPack;
            return kind;
        }

        protected PackageAction GetPreferredPackageAction()
            => CanTest ? PackageAction.PackAndTest : PackageAction.JustPack;

        protected virtual void OnCurrentProjectSaved()
        {
            Messages.Push(new Message(m_msgId, GetSavedSuccessMessage(), MessageKind.Ok));
        }

        protected void OnQueryingChanged(bool isQuerying, string message)
        {
            // Push on start and pop on finish under m_queryMsgId, so the build and web messages
            // are left in place.
            if (isQuerying)
                Messages.Push(new ProgressMessage(m_queryMsgId, message, ProgressMessageKind.Refreshing));
            else
                Messages.Pop(m_queryMsgId);
        }

        /// <summary>
        /// Re-runs the connection check on each network availability change; the returned task is
        /// not awaited.
        /// </summary>
        protected void OnNetworkAvailabilityChanged(object _1, NetworkAvailabilityEventArgs _2)
            => EnsureInternetAccess();

        protected async Task EnsureInternetAccess()
        {
            bool hasWeb;

            try
            {
                // A check that throws is logged and treated as offline, but unlike a false result
                // it pushes no warning message.
                hasWeb = await RhinoCode.IsWebAccessibleAsync()
                    .ConfigureAwait(false);;
                if (hasWeb)
                    m_messages.Pop(m_webMsgId);
                else
                    m_messages.Push(new Message(m_webMsgId, GetWebRequiredMessage(), MessageKind.Warning));
            }
            catch (Exception error)
            {
                RhinoCode.Logger.Error($"Error checking connection | {error}");
                hasWeb = false;
            }

            // The property update goes through InvokeEvent because ConfigureAwait(false) may have
            // left this method on a thread-pool thread.
            InvokeEvent(() =>
            {
                IsWebConnected = hasWeb;
                OnPropertyChanged(nameof(IsWebConnected));
                OnPropertyChanged(nameof(CanPublish));
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the four sub-aspects listed and the token source, and only when
                // disposing.
                m_buildIdentity.Dispose();
                m_buildTargets.Dispose();
                m_buildServers.Dispose();
                m_buildPath.Dispose();
                m_taskTokens.Dispose();
            }
            base.Dispose(disposing);
        }

        #region ISerializable

        public override void Read(IReader reader)
        {
            base.Read(reader);

            // Known publishers are replaced only when an identities array is present; otherwise
            // the current list is kept.
            if (reader.TryReadArray("identities", out PublisherIdentity[] identities))
                Identity.Authors.KnownPublishers.Reset(identities);
        }

        public override void Write(IWriter writer)
        {
            base.Write(writer);

            // An empty list writes no key, so a later Read leaves whatever list it already holds.
            if (Identity.Authors.KnownPublishers.Count > 0)
                writer.WriteArray("identities", Identity.Authors.KnownPublishers.GetItems());
        }

        #endregion // ISerializable
    }
}
