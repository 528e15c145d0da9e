using System;
using System.Collections.Concurrent;
using System.Windows;

namespace Zenlelio.WelleBex.Basic.ThemeManagement
{
    /// <summary>
    /// Provides a mechanism for centralized WelleBex theme management.
    /// </summary>
    public class ThemeManager
    {
        /// <summary>
        /// Cleared by RemoveTheme so the next appearance change merges the theme back in before
        /// applying an appearance.
        /// </summary>
        private bool initialized;
        private ThemeAppearance appearance = ThemeAppearance.Light;

        private ThemeResourceProvider themeResourceProvider = new ThemeResourceProvider();

        /// <summary>
        /// Occurs after the theme appearance has changed.
        /// </summary>
        public event EventHandler AppearanceChanged;

        /// <summary>
        /// Gets a singleton value for the <see cref="ThemeManager"/> type.
        /// </summary>
        public static ThemeManager Instance { get; } = new ThemeManager();

        /// <summary>Creates a new instance of <see cref="ThemeManager" /> and applies the
        /// theme resources.</summary>
        public ThemeManager() => this.EnsureTheme();

        /// <summary>
        /// Gets or sets the current theme appearance.
        /// </summary>
        public ThemeAppearance Appearance
        {
            set
            {
                // Runs before the appearance is applied so the theme dictionary is merged ahead of
                // the appearance dictionary after a RemoveTheme.
                this.EnsureTheme();

                this.appearance = value;

                var owner = Application.Current.Resources;
                // Enum names reach the provider as "Dark" or "Light"; the provider compares
                // without regard to case.
                this.themeResourceProvider.SelectAppearance(owner, this.appearance.ToString());

                // Raised on every assignment, even when the value has not changed.
                this.AppearanceChanged?.Invoke(this, EventArgs.Empty);
            }
            get => this.appearance;
        }

        /// <summary>
        /// Removes the theme and both appearance dictionaries from the application resources; the
        /// stored appearance value is kept.
        /// </summary>
        public void RemoveTheme()
        {
            var owner = Application.Current.Resources;
            this.themeResourceProvider.RemoveResources(owner);

            this.initialized = false;
        }

        /// <summary>
        /// The singleton is created on first access, so Application.Current must already exist by
        /// then.
        /// </summary>
        private void EnsureTheme()
        {
            if (this.initialized)
                return;

            var owner = Application.Current.Resources;
            this.themeResourceProvider.SelectTheme(owner, "wellebex");

            this.initialized = true;
        }

    }

}
