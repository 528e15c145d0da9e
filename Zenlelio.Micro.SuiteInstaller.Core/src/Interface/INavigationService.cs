/*
 * Declares navigation by string id. View models are registered under an id, NavigateTo switches to
 * one, with an overload that also takes a back target id, NavigateBack and CanNavigateBack cover
 * the return path, and CurrentViewModelChanged passes the new view model.
 */
using System;

using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface INavigationService
    {
        event EventHandler<ViewModelBase> CurrentViewModelChanged;

        ViewModelBase CurrentViewModel { get; }

        bool CanNavigateBack { get; }

        void Register(string id, ViewModelBase viewModel);

        void NavigateTo(string id);

        void NavigateTo(string id, string backTargetId);

        void NavigateBack();

        void SetPreviousViewModel(string id);
    }
}
