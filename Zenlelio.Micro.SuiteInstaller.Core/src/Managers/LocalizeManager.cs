/*
 * Tracks which neutral cultures have string resources, returns localized strings by id, and
 * switches the culture for the whole process. Initialize fills the set of available cultures and
 * sets the starting CurrentCulture. It must run before SetCulture, which reads CurrentCulture and
 * stores the choice through IUserSettings so that ApplyLastUsedCulture can restore it later. A
 * culture switch updates the thread cultures and the default thread cultures, sets
 * StringResources.Culture, and raises OnCultureChanged and a PropertyChanged for the indexer so
 * bindings refresh. The WPF Language metadata is overridden at most once per instance.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Managers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Resources;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;


    using Zenlelio.Micro.SuiteInstaller.Core.Interface;
    using Zenlelio.Micro.SuiteInstaller.Core.Resources;
    using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

    /// <summary>
    /// The localize manager.
    /// </summary>
    public class LocalizeManager : ILocalizeManager, INotifyPropertyChanged
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Receives the chosen culture in SetCulture, which is null when the system default is
        /// followed, and gives it back in ApplyLastUsedCulture.
        /// </summary>
        private readonly IUserSettings userSettings;

        /// <summary>
        /// The available cultures.
        /// </summary>
        private readonly HashSet<CultureInfo> availableCultures = new HashSet<CultureInfo>();

        /// <summary>
        /// The language metadata overridden.
        /// </summary>
        private bool languageMetadataOverridden;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizeManager"/> class.
        /// </summary>
        /// <param name="userSettings">
        /// The user Settings.
        /// </param>
        public LocalizeManager(IUserSettings userSettings)
        {
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Occurs when a culture changed.
        /// </summary>
        public event EventHandler<CultureChangedEventArgs> OnCultureChanged;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        public IEnumerable<CultureInfo> AvailableCultures
        {
            get
            {
                // Returns the live set, so callers also see cultures added by a later Initialize
                // call. A HashSet keeps each culture only once but has no guaranteed order.
                return this.availableCultures;
            }
        }

        /// <inheritdoc />
        public CultureInfo CurrentCulture { get; private set; }

        /// <inheritdoc />
        public string this[string id]
        {
            get
            {
                // GetString without a culture argument looks the string up in the thread UI
                // culture, which SetCulture sets.
                string localizedString = StringResources.ResourceManager.GetString(id);
                // Missing and empty entries are handled the same way. For the id "OkButton" with
                // no entry, the indexer returns "OkButton", so the UI shows the key instead of a
                // blank.
                if (string.IsNullOrEmpty(localizedString))
                {
                    logger.Info("No string found in ResourceManager for " + id + " returning the id itself.");
                    localizedString = id;
                }

                return localizedString;
            }
        }

        /// <inheritdoc />
        public void SetCulture(CultureInfo culture, bool raiseCultureChanged = true)
        {
            // Works out the culture used when the culture argument is null. It walks up from the
            // installed UI culture to its neutral ancestor, so de-AT gives de.
            CultureInfo defaultCulture = CultureInfo.InstalledUICulture;
            while (defaultCulture != null && !defaultCulture.IsNeutralCulture)
            {
                defaultCulture = defaultCulture.Parent;
            }

            if (defaultCulture == null)
            {
                defaultCulture = new CultureInfo("en");
            }

            // Choosing automatic mode while the current culture already equals that fallback does
            // nothing, and nothing is stored or raised. This line relies on Initialize having set
            // CurrentCulture.
            if (culture == null && this.CurrentCulture.Equals(defaultCulture))
            {
                return;
            }

            // A non-null culture equal to CurrentCulture is ignored, so selecting it again does
            // not rewrite settings or raise events.
            if (culture == null || !culture.Equals(this.CurrentCulture))
            {
                // The raw choice is stored, not the resolved culture, so null keeps automatic mode
                // across restarts.
                this.userSettings.ActiveCulture = culture;

                CultureInfo currentCulture = culture ?? defaultCulture;
                Thread.CurrentThread.CurrentCulture = currentCulture;
                Thread.CurrentThread.CurrentUICulture = currentCulture;
                // Setting the default thread cultures makes threads created later start with the
                // same culture.
                CultureInfo.DefaultThreadCurrentCulture = currentCulture;
                CultureInfo.DefaultThreadCurrentUICulture = currentCulture;
                this.CurrentCulture = currentCulture;

                // Runs after the thread culture is set, because the override reads
                // CultureInfo.CurrentCulture.
                this.OverrideLanguagePropertyMetadata();

                StringResources.Culture = culture;

                if (raiseCultureChanged)
                {
                    // The event arguments carry the requested culture, which is null in automatic
                    // mode.
                    this.OnCultureChanged?.Invoke(this, new CultureChangedEventArgs(culture));
                }

                // "Item[]" is the property name WPF uses for indexer bindings, so every binding to
                // this[id] is evaluated again.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));

                logger.Info("Culture switched to " + (culture?.Name ?? "Auto"));

                if (raiseCultureChanged)
                {
                    TelemetryHelper.ReportCultureChange(culture);
                }
            }
        }

        /// <inheritdoc />
        public void ApplyLastUsedCulture(bool raiseCultureChanged = true)
        {
            // A null value from the settings means automatic mode, which resolves to the neutral
            // parent of the installed UI culture.
            CultureInfo lastUsedCulture = this.userSettings.ActiveCulture;
            this.SetCulture(lastUsedCulture, raiseCultureChanged);
        }

        /// <inheritdoc />
        public void Initialize()
        {
            ResourceManager rm = new ResourceManager(typeof(StringResources));

            // Keeps neutral cultures with a non-empty tag that have their own resource set.
            // Because tryParents is false, a culture does not count by falling back to the
            // invariant resources.
            foreach (CultureInfo c in CultureInfo.GetCultures(CultureTypes.AllCultures).Where(c => c.IetfLanguageTag != string.Empty && c.IsNeutralCulture && rm.GetResourceSet(c, true, false) != null))
            {
                this.availableCultures.Add(c);
            }

            // Starts from the thread culture, which need not be one of the available cultures.
            this.CurrentCulture = CultureInfo.CurrentCulture;
        }

        /// <inheritdoc />
        public void Initialize(params CultureInfo[] cultures)
        {
            // A null array falls back to finding cultures from the resources.
            if (cultures == null)
            {
                this.Initialize();
                return;
            }

            foreach (CultureInfo c in cultures)
            {
                this.availableCultures.Add(c);
            }

            // Requires at least one culture, because First() throws on an empty set. The start
            // culture is taken from the set's order, not necessarily from cultures[0].
            this.CurrentCulture = this.availableCultures.First();
        }

        /// <summary>
        /// Overrides the language property metadata.
        /// </summary>
        private void OverrideLanguagePropertyMetadata()
        {
            try
            {
                // The flag makes this run once per instance, because WPF lets a type's metadata be
                // overridden only once and a second override throws.
                if (!this.languageMetadataOverridden)
                {
                    // The flag is set before the calls, so a failure inside them is not retried on
                    // the next switch.
                    this.languageMetadataOverridden = true;
                    // Uses the culture that is current at the first switch. Later switches leave
                    // the default Language that was registered here unchanged.
                    var language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
                    FrameworkElement.LanguageProperty.OverrideMetadata(
                        typeof(FrameworkElement),
                        new FrameworkPropertyMetadata(language));

                    // These content element types get their own override, so documents and text
                    // elements default to the same language as controls.
                    var frameworkContentElementOverridingTypes = new List<Type>
                    {
                        typeof(DefinitionBase),
                        typeof(FixedDocument),
                        typeof(FixedDocumentSequence),
                        typeof(FlowDocument),
                        typeof(TableColumn),
                        typeof(TextElement)
                    };

                    foreach (Type type in frameworkContentElementOverridingTypes)
                    {
                        FrameworkContentElement.LanguageProperty.OverrideMetadata(
                            type,
                            new FrameworkPropertyMetadata(language));
                    }
                }
            }
            catch (Exception)
            {
                // ignore exception
            }
        }
    }
}
