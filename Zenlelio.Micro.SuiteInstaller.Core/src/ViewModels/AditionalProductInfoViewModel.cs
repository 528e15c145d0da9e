/*
 * Lists additional information documents for a product and opens the chosen document's URL in the
 * browser.
 */
using System.Collections.Generic;
using System.Windows.Input;

using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.ViewModels
{
    public class AditionalProductInfoViewModel : ViewModelBase
    {
        public AditionalProductInfoViewModel(IEnumerable<InfoDocumentModel> infoDocumentModels)
        {
            InfoDocuments = infoDocumentModels;
            OpenInfoDocumentCommand = new RelayCommand(OpenInfoDocument);
        }

        public IEnumerable<InfoDocumentModel> InfoDocuments
        {
            get => GetProperty(() => InfoDocuments);
            set => SetProperty(() => InfoDocuments, value);
        }

        public ICommand OpenInfoDocumentCommand { get; }

        private void OpenInfoDocument(object parameter)
        {
            // The command parameter is the bound item; anything other than an InfoDocumentModel,
            // including null, is ignored without error.
            if (parameter is InfoDocumentModel infoDocumentModel)
            {
                WebUtils.OpenUrlInBrowser(infoDocumentModel.Url);
            }
        }
    }
}
