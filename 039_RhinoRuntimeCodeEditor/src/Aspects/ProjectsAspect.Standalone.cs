/*
 * Tracks which project is open in the editor and keeps a list of Code objects in step with it.
 * Switching Current first detaches every listed code from the old project, then attaches them to
 * the new one. Changes to the Codes list attach or detach only the affected items. A code in the
 * project gets the project server's arguments and the project libraries. A code outside the
 * project but matched to a project library gets the library's other codes as text references. The
 * nested ProjectItem wraps one project, follows its library, resource and storage events, and
 * reports each of them back to the owning aspect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    public abstract class ProjectsAspect<TItem,TItemOut> : 
                          Aspect, IProjectsAspect

        where TItem : ProjectsAspect<TItem,TItemOut>.ProjectItem,TItemOut
        where TItemOut:IProjectItem
    {
        /// <summary>
        /// Backing field for Current. OpenProject and CloseProject read it before replacing it, so
        /// they can dispose the item that was open before.
        /// </summary>
        protected TItem m_project;
        
        /// <summary>
        /// Codes kept in step with the open project. GetCodes treats null as an empty list.
        /// </summary>
        protected IListAspect<Code> m_codes;

        public bool HasProject
        {
            get
            {
                return Current != null;
            }
        }
        IProjectItem IProjectsAspect.Current
        {
            get
            {
                return Current;
            } 
            set
            {
                // The pattern test also fails for null, so setting null through this interface
                // throws. Only the typed Current setter or CloseProject can clear the project.
                if (value is TItem current)
                {
                    Current = current;
                    return;
                }
                throw new ArgumentTypeException(nameof(Current), typeof(TItem));
            }
        }

        public TItem Current
        {
            get
            { 
                return m_project;
            } 
            set
            {
                // Compares by reference, not with the overloaded ==, which calls two items over
                // equal projects equal. A new item for the same project therefore still raises the
                // change callbacks.
                if (ReferenceEquals(m_project, value))
                {
                    return;
                }

                // OnCurrentChanging gets the old item while m_project still holds it. The codes
                // are detached from the old project before the field changes and OnCurrentChanged
                // attaches them to the new one.
                OnCurrentChanging(m_project);
                m_project = value;
                OnCurrentChanged();
            }
        }
        public IListAspect<Code> Codes
        {
            get
            {
                return m_codes; 
            }
            set
            {
                if (m_codes == value)
                {
                    return;
                }
                // Moves the CollectionChanged handler from the old list to the new one, so edits
                // to a list that has been replaced no longer reach OnCodesChanged.
                if (m_codes != null)
                {
                    m_codes.CollectionChanged -= OnCodesChanged;
                }
                m_codes = value;
                if (m_codes != null)
                {
                    m_codes.CollectionChanged += OnCodesChanged;
                }
                OnPropertyChanged(nameof(Codes));
            }
        }

        bool IProjectsAspect.TryGetCurrent(out IProjectItem item)
        {
            item = null;
            if (TryGetCurrent(out TItem current))
            {
                item = current;
                return true;
            }
            return false;
        }

        public bool TryGetCurrent(out TItem code)
        {
            code = null;
            // Current is declared as TItem, so this test only fails when Current is null.
            if (Current is TItem current)
            {
                code = current;
                return true;
            }
            return false;
        }

        public bool TryGetCurrent(out IProject project)
        {
            project = null;
            if (TryGetCurrent(out TItem current))
            {
                project = current.Project;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the old item before assigning. If CreateProjectItem returns a different instance,
        /// the old one is disposed only after the switch, so its project has already been detached
        /// from the codes.
        /// </summary>
        public void OpenProject(IProject project,bool readOnly)
        {
            TItem previous = m_project;

            Current = CreateProjectItem(project, readOnly);

            // When the same instance comes back, the Current setter returns early. Disposing it
            // here would leave the open item unsubscribed from its project.
            if (!ReferenceEquals(previous, m_project))
            {
                previous?.Dispose();
            }
        }

        public void CloseProject()
        {
            TItem current = m_project;

            // Clearing Current first runs OnCurrentChanging, which detaches every code from the
            // project before the item is disposed.
            Current = null;

            current?.Dispose();
        }

        protected abstract TItem CreateProjectItem(IProject project, bool readOnly);

        protected virtual void OnCurrentChanging(TItem item)
        {
            if (item != null)
            {               
                TryUnSetCodeProjects(item.Project);
            }           
        }

        protected virtual void OnCurrentChanged()
        {
            if (m_project != null)
            {
                TrySetCodeProjects(m_project.Project);
            }
            OnPropertyChanged(nameof(Current));
            OnPropertyChanged(nameof(HasProject));
        }

        /// <summary>
        /// Applies list edits to the open project. Add attaches the new items, Remove detaches the
        /// old ones, Replace does both, and Move changes no membership so it does nothing.
        /// </summary>
        protected void OnCodesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    SetProject(e.NewItems);

                    break;
                case NotifyCollectionChangedAction.Remove:

                    UnSetProject(e.OldItems);                    

                    break;
                case NotifyCollectionChangedAction.Replace:

                    UnSetProject(e.OldItems);

                    SetProject(e.NewItems);

                    break;
                case NotifyCollectionChangedAction.Move:

                    break;
                // Reset falls through to default. Every item the sender lists is attached again,
                // because the event gives no old or new items.
                case NotifyCollectionChangedAction.Reset:  
                   
                default:
                    if (sender is IListAspect<Code> collection)
                    {
                        SetProject(collection.GetItems());  
                    }
                    break;
            }
        }

        protected void SetProject(IEnumerable items)
        {
            // Does nothing when no project is open or the event carries no item list. Entries that
            // are not Code are skipped by OfType.
            if (items != null && TryGetCurrent(out IProject project))
            {
                foreach (Code code in items.OfType<Code>())
                {
                    TrySetProject(project,code);
                }
            }
        }

        protected void UnSetProject(IEnumerable items)
        {
            if (items != null && TryGetCurrent(out IProject project))
            {
                foreach (Code code in items.OfType<Code>())
                {
                    TryUnSetProject(project,code);
                }
            }
        }

        /// <summary>
        /// Uses |= so that every code is visited even after one succeeds. The result is true if any
        /// single code was updated.
        /// </summary>
        protected bool TryUpdateCodeProjects(IProject project)
        {
            bool result = false;
            foreach (var code in GetCodes())
            {
                result |= TryUpdateProject(project, code);
            }
            return result;
        }

        protected bool TrySetCodeProjects(IProject project)
        {
            bool result = false;
            foreach (var code in GetCodes()) 
            {
                result |= TrySetProject(project, code);
            }
            return result;
        }
        
        protected bool TryUnSetCodeProjects(IProject project) 
        {
            bool result = false;
            foreach (var code in GetCodes())
            {
                result |= TryUnSetProject(project, code);
            }
            return result;
        }

        protected bool TryUpdateProject(IProject project, Code code)
        {
            // || short-circuits, so the unset runs only when TrySetProject returns false. That
            // happens for a code outside the project when no library is found or the reference
            // step fails.
            return TrySetProject(project, code) || TryUnSetProject(project, code); 
        }

        protected bool TrySetProject(IProject project, Code code)
        {
            // result starts as true and is combined with a non-short-circuit |, so both the
            // parameters and the libraries are always set. Either way the branch returns true for
            // a code the project contains.
            bool result = true;

            if (project.ContainsCode(code))
            {
                return result | 
                       TrySetCodeParams(project, code) | 
                       TrySetCodeLibraries(project, code);
            }

            // For a code outside the project, this sets text references only when the project's
            // libraries find a library for that code. Otherwise it returns false and changes
            // nothing.
            return project.Libraries.TryFindLibrary(code, out ILanguageLibrary library) && 
                   TrySetCodeTextReferences(code, library);
        }

        protected bool TryUnSetProject(IProject project, Code code)
        {
            bool result =true;

            if (project.ContainsCode(code))
            {
                // Mirrors TrySetProject. Both resets run and the result is true for a contained
                // code. A non-contained code clears its text references only if a library still
                // matches.
                return result | 
                       TryUnSetCodeParams(code) | 
                       TryUnSetCodeLibraries(code);
            }

            return project.Libraries.TryFindLibrary(code, out ILanguageLibrary _) &&
                   TryUnSetCodeTextReferences(code);
        }

        protected bool TrySetCodeParams(IProject project, Code code)
        {
            // Replaces the code's inputs with the arguments the project's server gives for the
            // code's language id.
            code.Inputs.Set(project.Server.GetArguments(code.Language.Id));
            return true;
        }

        protected bool TrySetCodeLibraries(IProject project, Code code)
        {
            code.Libraries.Set(project.Libraries);
            return true;
        }


        protected bool TrySetCodeTextReferences(Code code, ILanguageLibrary library)
        {
            // Builds the reference list from every code in the library except the code itself,
            // matched by Uri. A code that is not a SourceCode is wrapped in one. The nulls
            // returned for the code itself are then dropped by OfType<SourceCode>.
            code.Text.References.Set(library.GetCodes().
                                               Select(c =>
                                               {
                                                   if (c.Uri == code.Uri)
                                                   {
                                                       return null;
                                                   }
                                                   if (c is SourceCode source)
                                                   {
                                                       return source;
                                                   }
                                                   return new SourceCode(c);
                                               }).
                                               OfType<SourceCode>());
            return true;
        }
        
        protected bool TryUnSetCodeParams(Code code)
        {         
            // Resets the inputs to the arguments from RhinoCode.ProjectServers for the same
            // language id, so the code no longer depends on the project's own server.
            code.Inputs.Set(RhinoCode.ProjectServers.GetArguments(code.Language.Id));         
            return true;
        }

        protected bool TryUnSetCodeLibraries(Code code)
        {
            // An empty array, not null, so the code keeps a valid but empty library set.
            code.Libraries.Set(new ILanguageLibrary[0]);
            return true;
        }

        protected bool TryUnSetCodeTextReferences(Code code)
        {
            code.Text.References.Clear();
            return true;
        }

        /// <summary>
        /// Empty hooks that ProjectItem calls through m_model for each project event. Subclasses
        /// override them to react to an item's changes.
        /// </summary>
        protected virtual void OnItemReadOnlyChanged(TItem item)
        {

        }
        protected virtual void OnItemStoredStatusChanged(TItem item)
        {

        }
        protected virtual void OnItemLibraryChanged(TItem item)
        {

        }
        protected virtual void OnItemLibrariesSet(TItem item,ProjectLibrariesSetEventArgs args)
        {

        }
        protected virtual void OnItemLibrariesChanged(TItem item, ProjectLibrariesChangedEventArgs args)
        {

        }
        protected virtual void OnItemResourcesChanged(TItem item, ProjectResourcesChangedEventArgs args)
        {

        }
        protected virtual void OnItemResourcesSet(TItem item, ProjectResourcesSetEventArgs args)
        {

        }
        protected virtual void OnItemStorageSet(TItem item, ProjectStorageSetEventArgs args)
        {

        }
        protected virtual void OnItemStorageChanged(TItem item, StorageChangedEventArgs  args)
        {

        }
        protected IEnumerable<Code> GetCodes()
        { 
            // The as-cast also yields the empty sequence when m_codes is null.
            return m_codes as IEnumerable<Code>?? Enumerable.Empty<Code>();
        }


        /// <summary>
        /// Wraps one project for the aspect. It subscribes to the project's events when it is built
        /// and unsubscribes when it is disposed. Equality and hashing go by the wrapped project.
        /// </summary>
        public class ProjectItem : Aspect, IProjectItem
        {
            protected readonly ProjectsAspect<TItem,TItemOut> m_model;
           
            /// <summary>
            /// m_readOnly is fixed when the item is built. m_overrideReadOnly can be changed later
            /// through SetReadOnlyOverride.
            /// </summary>
            protected bool m_readOnly;
            protected bool m_overrideReadOnly;
            public IProject Project { get; }
            public StorageStatus StoredStatus
            {
                get { return m_storedstatus; }
                protected set {
                    if (m_storedstatus!=value) {
                        m_storedstatus = value;
                        OnPropertyChanged(nameof(StoredStatus));
                        OnStoredStatusChanged();
                    }
                }
            }
            public bool ReadOnly
            {
                get
                {
                    // The fixed flag and read-only storage both win over the override. For
                    // example, readOnly false, writable storage and override true gives true, but
                    // the override cannot make read-only storage writable.
                    if (m_readOnly || (Project.HasStorage && Project.Storage.IsReadOnly)) {
                        return true;
                    }
                    return m_overrideReadOnly;
                }
            }

            /// <summary>
            /// Starts as NoStorage but the constructor overwrites it with the project's status
            /// right away.
            /// </summary>
            protected StorageStatus m_storedstatus = StorageStatus.NoStorage;

            public ProjectItem(ProjectsAspect<TItem, TItemOut> model,IProject project, bool readOnly)
            {
                if (model == null)
                {
                    throw new ArgumentNullException(nameof(model));
                }
                if (project == null)
                {
                    throw new ArgumentNullException(nameof(project));
                }
                m_model = model;
                m_readOnly = readOnly;
                m_storedstatus = project.StoredStatus;
                Project = project;
                SubscribeProject();

                // Tries to load an assembly from each resource when the item is created. The
                // result and the out value are ignored.
                foreach (var resource in Project.Resources)
	            {
                    resource.TryLoadAssembly(out Assembly assembly);
	            }
            }
            public void SetReadOnlyOverride(bool readOnly)
            {
                m_overrideReadOnly = readOnly;
                OnReadyOnlyChanged();
            }
            
            /// <summary>
            /// The cast goes through object because C# will not convert the generic base type
            /// straight to TModel. A TModel that does not match the real model type throws
            /// InvalidCastException.
            /// </summary>
            protected TModel GetModel<TModel>() where TModel : ProjectsAspect<TItem, TItemOut>
            {
                return (TModel)(object)m_model;
            }

            protected void SubscribeProject()
            {
                Project.Changed += OnProjectLibraryChanged;
                Project.LibrariesSet += OnProjectLibrariesSet;
                Project.ResourcesSet += OnProjectResourcesSet;
                Project.StorageSet +=OnProjectStorageSet;
                // Also subscribes to the current libraries, resources and storage objects. The
                // *Set handlers later move these subscriptions when the project swaps one of those
                // objects.
                SubscribeProjectLibraries(Project.Libraries);
                SubscribeProjectResources(Project.Resources);
                if (Project.HasStorage) {
                    SubscribeProjectStorage(Project.Storage);
                } 
            }

            protected void SubscribeProjectLibraries(ProjectLibraries libraries)
            {            
                libraries.Changed += OnProjectLibrariesChanged; 
                // Sets the filter before turning events on, so library events are limited to
                // code-reference changes from the moment they start.
                libraries.EventsFilter = LibraryEventFilter.CodeReference;             
                libraries.Events = true;                
            }

            protected void SubscribeProjectResources(ProjectResources resources)
            {                
                resources.Changed += OnProjectResourcesChanged;
            }

            protected void SubscribeProjectStorage(IStorage storage)
            {          
                storage.Changed += OnProjectStorageChanged;
                storage.Events = true;
            }

            protected void UnsubscribeProject()
            {
                Project.Changed -= OnProjectLibraryChanged;
                Project.LibrariesSet -= OnProjectLibrariesSet;
                Project.ResourcesSet -= OnProjectResourcesSet;
                Project.StorageSet -= OnProjectStorageSet;
                UnsubscribeProjectLibraries(Project.Libraries);
                UnsubscribeProjectResources(Project.Resources);
                if (Project.HasStorage) {
                    UnsubscribeProjectStorage(Project.Storage);
                } 
            }

            protected void UnsubscribeProjectLibraries(ProjectLibraries libraries)
            {
                libraries.Changed -= OnProjectLibrariesChanged;               
                libraries.Events = false;
            }

            protected void UnsubscribeProjectResources(ProjectResources resources)
            {                
                resources.Changed -= OnProjectResourcesChanged; 
            }

            protected void UnsubscribeProjectStorage(IStorage storage)
            {                 
                // Turns events off before removing the handler, in reverse of
                // SubscribeProjectStorage.
                storage.Events=false;
                storage.Changed -= OnProjectStorageChanged;
            }
            
            protected virtual void OnReadyOnlyChanged()
            {
                OnPropertyChanged(nameof(ReadOnly));
                // The double cast through object assumes the concrete item type is TItem. A
                // subclass that is not TItem throws InvalidCastException here and in every other
                // callback to m_model.
                m_model.OnItemReadOnlyChanged((TItem)(object)this);
            }
            protected virtual void OnStoredStatusChanged()
            {
                m_model.OnItemStoredStatusChanged((TItem)(object)this);
            }
            protected virtual void OnProjectLibraryChanged(ILibrary library)
            {
                // StoredStatus refreshes from the project on each event and raises its own
                // notifications only when the value actually changes.
                StoredStatus = Project.StoredStatus;
                m_model.OnItemLibraryChanged((TItem)(object)this);
            }
            protected virtual void OnProjectLibrariesChanged(ProjectLibraries a, ProjectLibrariesChangedEventArgs args)
            {
                StoredStatus = Project.StoredStatus;
                m_model.OnItemLibrariesChanged((TItem)(object)this, args);
            }
            protected virtual void OnProjectResourcesChanged(ProjectResources a, ProjectResourcesChangedEventArgs args)
            {
                StoredStatus = Project.StoredStatus;
                args.Resource.TryLoadAssembly(out Assembly assembly);
                m_model.OnItemResourcesChanged((TItem)(object)this, args);
            }
            protected virtual void OnProjectLibrariesSet(IProject project, ProjectLibrariesSetEventArgs args)
            {
                // The event carries the replaced libraries object. Unsubscribing from it stops
                // stale events, and the project's new libraries get the same handler and filter.
                ProjectLibraries previous = args.Previous;
                if (previous != null)
                {
                    UnsubscribeProjectLibraries(previous);                    
                }
                SubscribeProjectLibraries( project.Libraries);
                m_model.OnItemLibrariesSet((TItem)(object)this, args);
            }
            protected virtual void OnProjectResourcesSet(IProject project,ProjectResourcesSetEventArgs args)
            {
                ProjectResources previous = args.Previous;
                if (previous != null)
                {                   
                    UnsubscribeProjectResources(previous);                    
                }
                SubscribeProjectResources(project.Resources);
                m_model.OnItemResourcesSet((TItem)(object)this, args);
            }
            protected virtual void OnProjectStorageSet(IProject project, ProjectStorageSetEventArgs args)
            {
                IStorage previous = args.Previous;
                if (previous != null)
                {
                    UnsubscribeProjectStorage(previous);
                }
                // The project may now have no storage. Subscribing only when HasStorage is true
                // avoids reading Storage when there is none.
                if (project.HasStorage) {
                    SubscribeProjectStorage(project.Storage);
                }
                StoredStatus = Project.StoredStatus;
                m_model.OnItemStorageSet((TItem)(object)this, args);
            }
            protected virtual void OnProjectStorageChanged(IStorage storage, StorageChangedEventArgs args)
            {
                StoredStatus = Project.StoredStatus;
                // ReadOnly changes raise the item's read-only notifications and Loaded reloads the
                // project from that storage. The other kinds only refresh the status and pass the
                // event on to the model.
                switch (args.Kind)
	            {
                    case StorageChangeKind.ReadOnly:
                        OnReadyOnlyChanged();
                        break;
		            case StorageChangeKind.Loaded:
                        Project.TryLoad(storage);                   
                        break;
		            case StorageChangeKind.File:
                    case StorageChangeKind.Database:
                    case StorageChangeKind.Deleted:
                        break;
		            default:
                        break;
	            }              
                m_model.OnItemStorageChanged((TItem)(object)this,args);
            }

            public static bool operator !=(ProjectItem left, ProjectItem right)
            {
                return !(left==right);
            }
            /// <summary>
            /// Checks left for null by reference first, because calling Equals on a null left would
            /// throw. Two nulls are equal, and a null and a non-null are not.
            /// </summary>
            public static bool operator==(ProjectItem left,ProjectItem right)
            {
                if (ReferenceEquals(left, null)) 
                {
                    if (ReferenceEquals(right, null))
                    {
                        return true;
                    } 
                    return false;
                }
                return left.Equals(right);
            }

            public bool Equals(IProjectItem other)
            {
                if (other == null)
                {
                    return false;
                }
                // Items are equal when their projects are equal, even if they are different
                // wrapper instances.
                return Project.Equals(other.Project);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this,obj))
                {
                    return true;
                }
                if (obj is IProjectItem other)
                {
                    return Equals(other);
                }
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                // Hashes the project's Id, while Equals uses the project's own Equals.
                return Project.Id.GetHashCode();
            }

            protected override void Dispose(bool disposing)
            {
                // Unsubscribes only on explicit disposal. The handlers on the project belong to
                // this item and must be removed by it.
                if (disposing)
                {
                    UnsubscribeProject();
                }
            }

            public override void Read(IReader reader)
            {
            }

            public override void Write(IWriter writer)
            {
            }
        }
    }
}
