using System;
using System.Windows;

namespace Zenlelio.WelleBex.Basic.ThemeManagement
{
    /// <summary>
    /// Manages the theme, appearance and metric resource dictionaries merged into an owner dictionary.
    /// </summary>
    public interface IThemeResourceProvider
    {
        /// <summary>
        /// Occurs after an appearance has changed.
        /// </summary>
        event EventHandler<EventArgs>? AppearanceChanged;

        /// <summary>
        /// Occurs after a metric change.
        /// </summary>
        event EventHandler<EventArgs>? MetricChanged;

        /// <summary>
        /// Occurs after a theme change.
        /// </summary>
        event EventHandler<EventArgs>? ThemeChanged;

        /// <summary>
        /// Removes all provided resources (appearance and theme.)
        /// </summary>
        /// <param name="owner">The resource dictionary managing the resource(s).</param>
        void RemoveResources(ResourceDictionary owner);

        /// <summary>
        /// Sets the current appearance using a name.
        /// </summary>
        /// <param name="owner">The resource dictionary to use for managing the appearance.</param>
        /// <param name="name">The appearance to set.</param>
        void SelectAppearance(ResourceDictionary owner, string name);

        /// <summary>
        /// Sets the current metric using a name.
        /// </summary>
        /// <param name="owner">The resource dictionary to use for managing the metric.</param>
        /// <param name="name">The metric to set.</param>
        void SelectMetric(ResourceDictionary owner, string name);

        /// <summary>
        /// Sets the current theme using a name.
        /// </summary>
        /// <param name="owner">The resource dictionary to use for managing the theme.</param>
        /// <param name="name">The theme to set.</param>
        void SelectTheme(ResourceDictionary owner, string name);
    }
}
