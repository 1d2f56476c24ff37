/*
 * Defines themes that report a dark or light appearance, and a service that registers themes by id
 * and switches the active one. Registration and activation call overridable hooks. The registering
 * hook runs once per new id. The deactivating hook runs for the outgoing theme and the activating
 * hook for the incoming one, before CurrentTheme changes and notifies.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Editor.UI
{
    public abstract class Theme : Binder, ITheme
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract Appearance Appearance { get; }
        public abstract bool ZenMode { get; set; }


        public bool IsDark => Appearance == Appearance.Dark;
    }
    public class ThemeService<TTheme> : Binder, IThemeService
        where TTheme : ITheme
    {
        /// <summary>
        /// Static, so every service with the same TTheme shares one registry, while each service
        /// keeps its own current theme.
        /// </summary>
        protected static readonly IDictionary<string, TTheme> s_themes = new Dictionary<string, TTheme>();
        protected TTheme m_theme;

        public TTheme CurrentTheme
        {
            get => m_theme;
            // Setting this directly bypasses the registry and the hooks. Only a different instance
            // raises PropertyChanged.
            set
            {
                if (ReferenceEquals(m_theme, value))
                {
                    return;
                }
                m_theme = value;
                OnPropertyChanged(nameof(CurrentTheme));
            }
        }
        ITheme IThemeService.CurrentTheme => CurrentTheme;

        /// <summary>
        /// A theme whose id is already registered is not replaced, and its hook does not run.
        /// Activation then uses the stored instance for that id, not the one passed in.
        /// </summary>
        public void RegisterTheme(TTheme theme, bool activate = true)
        {
            if (theme is null)
            {
                throw new System.ArgumentNullException(nameof(theme));
            }
            if (!s_themes.ContainsKey(theme.Id))
            {
                OnThemeRegistering(theme);
                s_themes.Add(theme.Id, theme);
            }
            if (activate)
            {
                Activate(theme.Id);
            }
        }

        /// <summary>
        /// An unknown id throws KeyNotFoundException from the dictionary, while OfIdentity returns
        /// the default instead.
        /// </summary>
        public void Activate(string id) => Activate(s_themes[id]);
        void IThemeService.Activate(string id) => Activate(id);

        public IEnumerable<TTheme> Query() => s_themes.Values.AsEnumerable();
        IEnumerable<ITheme> IThemeService.Query() => Query().Cast<ITheme>();

        public TTheme OfIdentity(string id) => s_themes.TryGetValue(id, out var result) ? result : default;
        ITheme IThemeService.OfIdentity(string id) => OfIdentity(id);

        public bool IsActive(TTheme theme) => IsActive(theme.Id);
        /// <summary>
        /// With no current theme the compared id is empty, so IsActive of an empty id is true at
        /// that point.
        /// </summary>
        public bool IsActive(string id) => (m_theme?.Id ?? string.Empty) == id;

        /// <summary>
        /// Activating the current id again does nothing. When there is no previous theme, no
        /// deactivating hook runs.
        /// </summary>
        protected void Activate(TTheme theme)
        {
            if (m_theme is TTheme last)
            {
                if (last.Id == theme.Id)
                {
                    return;
                }
                OnThemeDeactivating(last);
            }
            OnThemeActivating(theme);
            CurrentTheme = theme;
        }

        protected virtual void OnThemeRegistering(TTheme theme) { }
        protected virtual void OnThemeActivating(TTheme theme) { }
        protected virtual void OnThemeDeactivating(TTheme theme) { }
    }
}
