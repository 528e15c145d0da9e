/*
 * Declares culture handling: the current and available cultures, SetCulture and
 * ApplyLastUsedCulture, and the OnCultureChanged event. Both setters take raiseCultureChanged,
 * which defaults to true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ILocalizeManager : IManager
    {
        event EventHandler<CultureChangedEventArgs> OnCultureChanged;

        CultureInfo CurrentCulture { get; }

        IEnumerable<CultureInfo> AvailableCultures { get; }

        void SetCulture(CultureInfo culture, bool raiseCultureChanged = true);

        void ApplyLastUsedCulture(bool raiseCultureChanged = true);
    }
}
