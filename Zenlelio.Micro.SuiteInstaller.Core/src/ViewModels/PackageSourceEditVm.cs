/*
 * Drives the dialog for adding or editing a package source. The constructor fills the list of
 * selectable provider types and picks one, and each selection change switches which input controls
 * are visible. Changing Name or Source makes WPF re-query ApplyCommand, whose can-execute check
 * runs validation and, as a side effect, writes the error text and its visibility. Apply builds
 * the resulting DataProviderMetadata, stores it in PackageProviderMetaData and closes the dialog
 * with true for the caller to read; Cancel closes it with false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.Collections.ObjectModel;

using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Customization;

using Button = System.Windows.Controls.Button;

using DataProvider = Zenlelio.Micro.SuiteInstaller.Base.Metadata.DataProviderMetadata;
using DataProviderType = Zenlelio.Micro.SuiteInstaller.Base.Enums.DataProviderType;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class PackageSourceEditVm : DialogBaseVm
    {
        private readonly IDataProviderManagerMaintenance dataProviderMgr;
        private readonly ICustomizationManager customizationManager;

        /// <summary>
        /// Chains to the add constructor first, so the type list and default selection already
        /// exist; it then overrides the title and fields with the provider's values.
        /// </summary>
        public PackageSourceEditVm(DataProviderMetadata provider, IDataProviderManagerMaintenance dataProviderMgr,
            ISelfUpdateService selfUpdateService, ICustomizationManager customizationManager)
            : this(dataProviderMgr, selfUpdateService, customizationManager)
        {
            this.Title = StringResources.EditPackageSource;
            this.Name = provider.Name;
            this.Source = provider.Url;
            // If the provider's type is not offered, for instance a RemoteFile source while a
            // self-update is postponed, this yields null: the selection is cleared, and visibility
            // stays as set for the default type.
            this.SelectedProvider = this.ProviderTypeViewModels.FirstOrDefault(vm => vm.Type == provider.Type);
        }

        public PackageSourceEditVm(IDataProviderManagerMaintenance dataProviderMgr,
            ISelfUpdateService selfUpdateService, ICustomizationManager customizationManager)
        {
            this.dataProviderMgr = dataProviderMgr;
            this.customizationManager = customizationManager;
            this.Title = StringResources.AddPackageSource;
            this.Name = string.Empty;
            this.Source = string.Empty;
            // These match the non-LocalFile layout and stay in place if no type ends up selected.
            this.VisibleOnLocalProviderType = Visibility.Collapsed;
            this.VisibleOnOtherProviderType = Visibility.Visible;
            this.InputStateText = string.Empty;
            this.ProviderTypeViewModels = new ObservableCollection<ProviderTypeViewModel>();
            // While a self-update is postponed only LocalFile can be chosen.
            if (selfUpdateService.IsSelfUpdatePostponed)
            {
                this.ProviderTypeViewModels.Add(new ProviderTypeViewModel(DataProviderType.LocalFile));
            }
            else
            {
                // Enum.GetValues returns values ordered by their underlying numbers, so the list
                // follows that order, and the default selection below is the first type offered in
                // it.
                foreach (var type in Enum.GetValues(typeof(DataProviderType)))
                {
                    var currentType = (DataProviderType)type;
                    // RemoteFile is offered only when no customised data provider is already
                    // locked.
                    if (currentType == DataProviderType.RemoteFile)
                    {
                        if (this.customizationManager.GetDataProviders().Any(x => x.IsLocked))
                        {
                            continue;
                        }
                    }

                    // Unknown is never offered as a choice in this dialog.
                    if (currentType != DataProviderType.Unknown)
                    {
                        this.ProviderTypeViewModels.Add(new ProviderTypeViewModel(currentType));
                    }
                }
            }

            // Setting the selection runs SetVisibilityBasedOnProviderType, so the visible controls
            // match the first type. For example, LocalFile alone, while a self-update is
            // postponed, shows the local-file controls.
            if (this.ProviderTypeViewModels.Count != 0)
            {
                this.SelectedProvider = this.ProviderTypeViewModels.FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the component is visible on data provider type other than LocalFile.
        /// </summary>
        public Visibility VisibleOnOtherProviderType
        {
            get => this.GetProperty(() => this.VisibleOnOtherProviderType);
            set => this.SetProperty(() => this.VisibleOnOtherProviderType, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the component is visible on local data provider type.
        /// </summary>
        public Visibility VisibleOnLocalProviderType
        {
            get => this.GetProperty(() => this.VisibleOnLocalProviderType);
            set => this.SetProperty(() => this.VisibleOnLocalProviderType, value);
        }

        public Visibility VisibleOnError
        {
            get => this.GetProperty(() => this.VisibleOnError);
            set => this.SetProperty(() => this.VisibleOnError, value);
        }

        /// <summary>
        /// Gets the input state text.
        /// </summary>
        public string InputStateText
        {
            get => this.GetProperty(() => this.InputStateText);
            private set => this.SetProperty(() => this.InputStateText, value);
        }

        public ObservableCollection<ProviderTypeViewModel> ProviderTypeViewModels
        {
            get;
        }

        public ProviderTypeViewModel SelectedProvider
        {
            get => this.GetProperty(() => this.SelectedProvider);
            set
            {
                // Visibility changes only when the selection actually changes to a type; a null
                // selection keeps the current visibility.
                if (this.SetProperty(() => this.SelectedProvider, value) && value != null)
                {
                    this.SetVisibilityBasedOnProviderType();
                }
            }
        }

        public string Title
        {
            get => this.GetProperty(() => this.Title);
            private init => this.SetProperty(() => this.Title, value);
        }

        public DataProviderMetadata PackageProviderMetaData
        {
            get => this.GetProperty(() => this.PackageProviderMetaData);
            private set => this.SetProperty(() => this.PackageProviderMetaData, value);
        }

        public string Source
        {
            get => this.GetProperty(() => this.Source);
            set
            {
                if (this.SetProperty(() => this.Source, value))
                {
                    // InvalidateRequerySuggested makes WPF call ApplyCommand's can-execute again,
                    // which reruns IsValid so the error text follows each edit.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public string Name
        {
            get => this.GetProperty(() => this.Name);
            set
            {
                if (this.SetProperty(() => this.Name, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        #region Commands

        /// <summary>
        /// A new RelayCommand is built on every read. Its can-execute is IsValid, which also
        /// updates InputStateText and VisibleOnError each time it runs.
        /// </summary>
        public ICommand ApplyCommand => new RelayCommand(_ => this.Apply(), _ => this.IsValid());

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(_ => this.Cancel());

        /// <summary>
        /// Gets the specify source command.
        /// </summary>
        public ICommand SpecifySourceCommand => new RelayCommand(_ => this.SpecifySource());

        #endregion

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        private void Cancel()
        {
            this.CloseDialog(false);
        }

        /// <summary>
        /// Applies this instance.
        /// </summary>
        private void Apply()
        {
            // Apply relies on a selected provider; GetErrors reports a missing one, which keeps
            // the command disabled.
            var provider = new DataProviderMetadata(this.Name, this.SelectedProvider.Type, this.Source, false);
            // The metadata is stored before CloseDialog(true), so the caller finds it once the
            // dialog reports success.
            this.PackageProviderMetaData = provider;
            this.CloseDialog(true);
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// Method returns <b>true</b> if the current <see cref="DataProviderMetadata"/> is valid for the insert
        /// operation according to the configured rules otherwise the method returns <b>false</b>.
        /// </returns>
        private bool IsValid()
        {
            // The text is stored even when empty, so an earlier error disappears once the input
            // becomes valid; whitespace-only text also counts as valid below.
            this.InputStateText = this.GetErrors();

            if (StringExtensions.IsNullOrWhiteSpace(this.InputStateText))
            {
                this.VisibleOnError = Visibility.Collapsed;
                return true;
            }
            else
            {
                this.VisibleOnError = Visibility.Visible;
            }

            return false;
        }

        private string GetErrors()
        {
            try
            {
                // Checks run in order and stop at the first failure: an exactly empty Name or
                // Source, then a missing provider type, then the manager's own rules. Null or
                // whitespace values pass this first check and reach the manager.
                if (this.Source == string.Empty || this.Name == string.Empty)
                {
                    this.VisibleOnError = Visibility.Visible;
                    return StringResources.SourceMustNotBeEmpty;
                }

                if (this.SelectedProvider is null)
                {
                    return StringResources.ProviderTypeMustNotBeEmpty;
                }

                var provider = new DataProviderMetadata(this.Name, this.SelectedProvider.Type, this.Source, false);
                var result = this.dataProviderMgr.ValidateDataProviderMetadata(provider, this.Name);

                // The manager's messages are joined with single spaces, so "A." and "B." become
                // "A. B."; an empty list gives an empty string, which means valid.
                var errors = result.Count > 0 ? string.Join(" ", result) : string.Empty;
                return errors;
            }
            catch (Exception ex)
            {
                // Any exception from building or validating the metadata becomes its message. It
                // is then shown as the error text and keeps Apply disabled, instead of escaping
                // from the can-execute check.
                return ex.Message;
            }
        }

        /// <summary>
        /// LocalFile is the type that shows the local-file controls; every other type shows the
        /// remaining controls.
        /// </summary>
        private void SetVisibilityBasedOnProviderType()
        {
            if (this.SelectedProvider.Type != DataProviderType.LocalFile)
            {
                this.VisibleOnOtherProviderType = Visibility.Visible;
                this.VisibleOnLocalProviderType = Visibility.Collapsed;
            }
            else
            {
                this.VisibleOnOtherProviderType = Visibility.Collapsed;
                this.VisibleOnLocalProviderType = Visibility.Visible;
            }
        }

        private void SpecifySource()
        {
            // A WinForms open-file dialog limited by the resource file filter. On OK the chosen
            // path becomes Source, which also re-queries Apply; any other result leaves Source
            // unchanged.
            var fileDialog = new OpenFileDialog();
            fileDialog.Filter = StringResources.FileFilter;
            if (fileDialog.ShowDialog() is DialogResult.OK)
            {
                this.Source = fileDialog.FileName;
            }
        }
    }
}
