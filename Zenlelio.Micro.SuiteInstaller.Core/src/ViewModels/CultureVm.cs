/*
 * Wraps a culture for a language selection list; a null culture stands for automatic selection and
 * shows that resource text, otherwise the culture's native name is shown.
 */
using System.Globalization;

using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public sealed class CultureVm : ViewModelBase
    {
        public CultureVm() 
        {
            CultureInfo = null;
            Start();
        }

        public CultureVm(CultureInfo ci)
        {
            CultureInfo = ci;
            Start();
        }

        public CultureInfo? CultureInfo { get; }

        /// <summary>
        /// For example, German displays as Deutsch.
        /// </summary>
        public string DisplayName => CultureInfo?.NativeName ?? StringResources.AutomaticSelection;

        /// <summary>
        /// Method for WpF binding to knwo what to display in ComboBox
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
