/*
 * Keeps one theme and appearance state for the running WPF application by merging dictionaries
 * from a ThemeResourceProvider into Application.Current.Resources. The constructor merges the base
 * theme. Setting Appearance first merges the theme again if RemoveTheme cleared it, then swaps in
 * the chosen appearance dictionary and raises AppearanceChanged. Each of these steps reads
 * Application.Current, so an application object must exist first.
 */
using System;
using System.Windows;

namespace Zenlelio.WelleBex.Extended.ThemeManagement
{
    public class ThemeManager
    {
        /// <summary>
        /// True while the base theme is merged; RemoveTheme clears it so the next Appearance set
        /// merges the theme again.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Reported as Light before any set, although no appearance dictionary is merged until the
        /// setter runs.
        /// </summary>
        private ThemeAppearance appearance = ThemeAppearance.Light;
        private ThemeResourceProvider themeResourceProvider = new ThemeResourceProvider();

        public ThemeManager()
        {
            EnsureTheme();
        }

        public event EventHandler AppearanceChanged;
        public ThemeAppearance Appearance
        {
            get
            {
                return appearance;
            }
            set
            {
                EnsureTheme();

                appearance = value;
                var resources = Application.Current.Resources;

                // ToString gives "Dark" or "Light"; the provider matches "dark" ignoring case and
                // treats any other text as light.
                themeResourceProvider.SelectAppearance(resources, appearance.ToString());

                AppearanceChanged?.Invoke(this, EventArgs.Empty);

            }
        }

        /// <summary>
        /// Built when the class is first used, and its constructor already touches
        /// Application.Current.
        /// </summary>
        public static ThemeManager Instance { get; } = new ThemeManager();

        public void RemoveTheme()
        {
            var resources = Application.Current.Resources;

            themeResourceProvider.RemoveResources(resources);
            initialized = false;
        }

        private void EnsureTheme()
        {
            if (!initialized)
            {
                var resources = Application.Current.Resources;

                themeResourceProvider.SelectTheme(resources, "wellebex");

                initialized = true;
            }
        }
    }
}
