using System;
using System.Windows;
using System.Xml.Linq;

#nullable enable
namespace Zenlelio.WelleBex.Basic.ThemeManagement
{
    /// <summary>
    /// Handles safe management and references to theme resource dictionaries.
    /// </summary>
    public class ThemeResourceProvider : IThemeResourceProvider
    {
        private ResourceDictionary? darkAppearance;
        private ResourceDictionary? lightAppearance;
        private ResourceDictionary? theme;

        /// <summary>
        /// Gets the name of the currently applied appearance.
        /// </summary>
        public string AppearanceName { get; private set; }

        /// <summary>
        /// Gets a <see cref="ResourceDictionary"/> representing the currently applied appearance.
        /// </summary>
        public ResourceDictionary? Appearance { get; protected set; }

        /// <summary>
        /// Gets the name of the currently applied metric.
        /// </summary>
        public string MetricName { get; private set; }

        /// <summary>
        /// Gets a <see cref="ResourceDictionary"/> representing the currently applied metric.
        /// </summary>
        public ResourceDictionary? Metric { get; protected set; }

        /// <summary>
        /// Gets the name of the current theme.
        /// </summary>
        public string ThemeName { get; private set; }

        /// <summary>
        /// Gets a <see cref="ResourceDictionary"/> representing the currently applied theme.
        /// </summary>
        public ResourceDictionary? Theme { get; protected set; }

        /// <summary>
        /// Occurs after an appearance has changed.
        /// </summary>
        public event EventHandler<EventArgs>? AppearanceChanged;

        /// <summary>
        /// Occurs after a metric change.
        /// </summary>
        public event EventHandler<EventArgs>? MetricChanged;

        /// <summary>
        /// Occurs after a theme change.
        /// </summary>
        public event EventHandler<EventArgs>? ThemeChanged;

        /// <summary>
        /// Removes all provided resources (appearance and theme.)
        /// </summary>
        /// <param name="owner">The resource dictionary managing the resource(s).</param>
        public void RemoveResources(ResourceDictionary owner)
        {
            // Removing a dictionary that is not merged leaves the collection unchanged, so this
            // can run before any selection or more than once.
            owner.MergedDictionaries.Remove(this.darkAppearance);
            owner.MergedDictionaries.Remove(this.lightAppearance);

            owner.MergedDictionaries.Remove(this.theme);
        }

        /// <summary>
        /// Sets the current appearance using a name.
        /// </summary>
        /// <param name="owner">The resource dictionary to use for managing the appearance.</param>
        /// <param name="name">The appearance to set.</param>
        public void SelectAppearance(ResourceDictionary owner, string name)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));

            this.EnsureResources();

            this.AppearanceName = name;

            // Any name other than "dark", null included, falls through to the light appearance.
            if (name != null && name.Equals("dark", StringComparison.OrdinalIgnoreCase))
            {
                // Remove then Add moves the dictionary to the end of the merged list, where its
                // keys take precedence over earlier dictionaries; selecting the same appearance
                // twice still leaves a single copy.
                owner.MergedDictionaries.Remove(this.darkAppearance);
                owner.MergedDictionaries.Add(this.darkAppearance);

                // Only one appearance dictionary stays merged, so the light keys cannot override
                // the dark ones.
                owner.MergedDictionaries.Remove(this.lightAppearance);

                this.Appearance = this.darkAppearance;
            }
            else
            {
                owner.MergedDictionaries.Remove(this.lightAppearance);
                owner.MergedDictionaries.Add(this.lightAppearance);

                owner.MergedDictionaries.Remove(this.darkAppearance);

                this.Appearance = this.lightAppearance;
            }

#pragma warning disable S3241
            this.AppearanceChanged?.Invoke(this, EventArgs.Empty);
#pragma warning restore S3241
        }

        /// <summary>
        /// Sets the current metric using a name.
        /// </summary>
        /// <param name="owner">The resource dictionary to use for managing the metric.</param>
        /// <param name="name">The metric to set.</param>
        public void SelectMetric(ResourceDictionary owner, string name)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));

            this.EnsureResources();

            // Only the name is stored; no metric dictionary is merged and Metric stays null.
            this.MetricName = name;

#pragma warning disable S3241
            this.MetricChanged?.Invoke(this, EventArgs.Empty);
#pragma warning restore S3241
        }

        /// <summary>
        /// Sets the current theme using a name.
        /// </summary>
        /// <param name="owner">The resource dictionary to use for managing the theme.</param>
        /// <param name="name">The theme to set.</param>
        public void SelectTheme(ResourceDictionary owner, string name)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));

            this.EnsureResources();

            this.ThemeName = name;

            // Removing first keeps a single merged copy when a theme is selected again. The name
            // is stored but not used to choose a file, so the same dictionary is merged for any
            // name.
            owner.MergedDictionaries.Remove(this.theme);
            owner.MergedDictionaries.Add(this.theme);

#pragma warning disable S3241
            this.ThemeChanged?.Invoke(this, EventArgs.Empty);
#pragma warning restore S3241
        }

        /// <summary>
        /// Loads the three dictionaries once; later calls reuse the same instances, which the
        /// Remove calls rely on to match what was merged.
        /// </summary>
        private void EnsureResources()
        {
            // Only the theme is tested because all three fields are assigned together.
            if (this.theme is not null)
                return;

            // Pack-style relative URIs into this assembly, so the XAML files must be compiled into
            // it as resources.
            this.theme = new ResourceDictionary() { Source = new Uri("/Zenlelio.WelleBex.Basic;component/Themes/WelleBex.xaml", UriKind.RelativeOrAbsolute) };
            this.darkAppearance = new ResourceDictionary() { Source = new Uri("/Zenlelio.WelleBex.Basic;component/Themes/Appearances/Appearance.Dark.xaml", UriKind.RelativeOrAbsolute) };
            this.lightAppearance = new ResourceDictionary() { Source = new Uri("/Zenlelio.WelleBex.Basic;component/Themes/Appearances/Appearance.Light.xaml", UriKind.RelativeOrAbsolute) };
        }
    }
}
