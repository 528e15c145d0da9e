/*
 * Loads a theme dictionary and two appearance dictionaries from pack URIs in this assembly on
 * first use, and adds them to or removes them from a caller-supplied owner's MergedDictionaries.
 * Each Select method rejects a null owner, makes sure the dictionaries exist, records the name and
 * raises its own event. SelectTheme and SelectAppearance also move their dictionary to the end of
 * the merged list, where its keys take precedence over earlier entries. SelectMetric only records
 * the name. RemoveResources takes the dictionaries out but keeps them loaded, so a later Select
 * re-adds the same instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.WelleBex.Basic.ThemeManagement;

namespace Zenlelio.WelleBex.Extended.ThemeManagement
{
    public class ThemeResourceProvider : IThemeResourceProvider
    {
        /// <summary>
        /// All three stay null until EnsureResources runs, which creates them together.
        /// </summary>
        private ResourceDictionary darkAppearance;
        private ResourceDictionary lightAppearance;
        private ResourceDictionary theme;

        /// <inheritdoc/>
        public event EventHandler<EventArgs>? AppearanceChanged;

        /// <inheritdoc/>
        public event EventHandler<EventArgs>? MetricChanged;

        /// <inheritdoc/>
        public event EventHandler<EventArgs>? ThemeChanged;

        /// <summary>
        /// The appearance dictionary most recently merged by SelectAppearance.
        /// </summary>
        public ResourceDictionary Appearance { get; protected set; }


        public string AppearanceName { get; private set; }


        public ResourceDictionary Metric { get; protected set; }


        public string MetricName { get; private set; }

        /// <summary>
        /// Gets the theme resources.
        /// </summary>
        /// <value>The theme resources.</value>
        public ResourceDictionary Theme { get; protected set; }

        /// <summary>
        /// Gets the theme name.
        /// </summary>
        /// <value>The theme name.</value>
        public string ThemeName { get; private set; }

        /// <summary>
        /// Removing a dictionary that is not in the list has no effect, so this can be called
        /// repeatedly.
        /// </summary>
        public void RemoveResources(ResourceDictionary owner)
        {
            owner.MergedDictionaries.Remove(darkAppearance);
            owner.MergedDictionaries.Remove(lightAppearance);
            owner.MergedDictionaries.Remove(theme);
        }

        public void SelectAppearance(ResourceDictionary owner, string name)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            EnsureResources();

            AppearanceName = name;

            // "Dark" from ThemeManager matches here; null, "Light" or any other text takes the
            // light branch.
            if (name != null && name.Equals("dark", StringComparison.OrdinalIgnoreCase))
            {
                // Removing before adding keeps a single copy and puts it last, so its keys win;
                // the other appearance is then removed so its keys do not linger.
                owner.MergedDictionaries.Remove(darkAppearance);
                owner.MergedDictionaries.Add(darkAppearance);
                owner.MergedDictionaries.Remove(lightAppearance);

                Appearance = darkAppearance;
            }
            else
            {
                owner.MergedDictionaries.Remove(lightAppearance);
                owner.MergedDictionaries.Add(lightAppearance);
                owner.MergedDictionaries.Remove(darkAppearance);

                Appearance = lightAppearance;
            }

            this.AppearanceChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SelectMetric(ResourceDictionary owner, string name)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            EnsureResources();

            // Only the name is stored; no metric dictionary is merged.
            this.MetricName = name;

            this.MetricChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SelectTheme(ResourceDictionary owner, string name)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            EnsureResources();

            this.ThemeName = name;

            // The same remove-then-add step keeps one copy of the theme and moves it to the end of
            // the list.
            owner.MergedDictionaries.Remove(this.theme);
            owner.MergedDictionaries.Add(this.theme);

            this.ThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        // ensure theme and appearance resources are loaded.
        private void EnsureResources()
        {
            // Because all three are created together, checking theme alone is enough. Setting
            // Source loads the XAML at once, resolving each relative pack URI against this
            // assembly's compiled resources.
            if (theme == null)
            {
                // Initialize theme resources.
                theme = new ResourceDictionary
                {
                    Source = new Uri("/Zenlelio.WelleBex.Extended;component/Themes/WelleBex.xaml", UriKind.RelativeOrAbsolute)
                };

                // Initialize appearance resources.
                darkAppearance = new ResourceDictionary
                {
                    Source = new Uri(
                        "/Zenlelio.WelleBex.Extended;component/Themes/Appearances/Appearance.Dark.xaml",
                        UriKind.RelativeOrAbsolute)
                };

                lightAppearance = new ResourceDictionary
                {
                    Source = new Uri(
                        "/Zenlelio.WelleBex.Extended;component/Themes/Appearances/Appearance.Light.xaml",
                        UriKind.RelativeOrAbsolute)
                };
            }
        }
    }
}
