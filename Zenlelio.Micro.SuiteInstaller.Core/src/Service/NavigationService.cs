/*
 * Switches the application between view models registered under string ids and remembers one view
 * model to go back to. The three navigation methods first check a shared flag and return at once
 * while another navigation is in progress. So a view model's Start, or a CurrentViewModelChanged
 * handler, that triggers navigation is ignored rather than nested. Every switch goes through
 * SetCurrentViewModel, which updates CurrentViewModel, raises the change event and then starts the
 * new view model.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using LoggerFactory = Zenlelio.Micro.SuiteInstaller.Core.LoggerFactory;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service
{
    public class NavigationService : INavigationService
    {
        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly Dictionary<string, ViewModelBase> viewModels;
        /// <summary>
        /// A single-level back target: only one entry is kept, and NavigateBack clears it.
        /// </summary>
        private ViewModelBase previousViewModel;
        private readonly AutoResetFlag isNavigating = new AutoResetFlag();

        public NavigationService()
        {
            CurrentViewModel = null;
            previousViewModel = null;
            viewModels = new Dictionary<string, ViewModelBase>();
        }

        public event EventHandler<ViewModelBase> CurrentViewModelChanged;
        public bool CanNavigateBack => previousViewModel != null;
        public ViewModelBase CurrentViewModel { get; private set; }

        public void Register(string id, ViewModelBase viewModel)
        {
            if (viewModels.ContainsKey(id))
            {
                // Ids are unique; registering the same id again throws instead of replacing the
                // view model.
                throw new InvalidOperationException($"View model id is already registered!");
            }

            logger.Info($"Register view model '{viewModel.GetType()}' with id '{id}'.");
            viewModels[id] = viewModel;
        }

        public void NavigateTo(string id)
        {
            if (isNavigating)
                return;

            using (isNavigating.Set())
            {
                // An unknown id is ignored without notice. Navigating to the view model already
                // shown does nothing and keeps the back target.
                if (viewModels.TryGetValue(id, out var viewModel) && CurrentViewModel != viewModel)
                {
                    // On the first navigation CurrentViewModel is null, so CanNavigateBack stays
                    // false.
                    previousViewModel = CurrentViewModel;
                    logger.Info($"Navigating to view model '{viewModel.GetType()}'.");
                    SetCurrentViewModel(viewModel);
                }
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, unknown ids throw, and the target is shown even if it
        /// is already current. All checks run before any state change, so a bad id leaves both view
        /// models untouched. A null backTargetId keeps the existing back target.
        /// </summary>
        public void NavigateTo(string id, string backTargetId)
        {
            if (isNavigating)
                return;


            using (isNavigating.Set())
            {
                if (!viewModels.ContainsKey(id))
                {
                    throw new ArgumentException("Navigation target doesn't exist", nameof(id));
                }

                if (backTargetId != null && !viewModels.ContainsKey(backTargetId))
                {
                    throw new ArgumentException("Navigation back target doesn't exist", nameof(backTargetId));
                }

                if (backTargetId != null)
                {
                    previousViewModel = viewModels[backTargetId];
                    logger.Info("Previous view model set to " + " '" + id + "'.");
                }

                var viewModel = viewModels[id];
                logger.Info($"Navigating to view model '{viewModel.GetType()}'.");
                SetCurrentViewModel(viewModel);
            }
        }

        public void NavigateBack()
        {
            if (isNavigating)
                return;


            using (isNavigating.Set())
            {
                if (previousViewModel != null)
                {
                    logger.Info($"Navigating back to view model '{previousViewModel.GetType()}'.");
                    SetCurrentViewModel(previousViewModel);
                    // Cleared after the switch, so two NavigateBack calls in a row go back only
                    // once.
                    previousViewModel = null;
                }
            }
        }

        /// <summary>
        /// Runs without the navigation guard; a null or unregistered id is ignored.
        /// </summary>
        public void SetPreviousViewModel(string id)
        {
            if (id != null && viewModels.TryGetValue(id, out var viewModel))
            {
                previousViewModel = viewModel;
                logger.Info("Previous view model set to " + " '" + id + "'.");
            }
        }

        private void SetCurrentViewModel(ViewModelBase viewModel)
        {
            using (new WaitCursor())
            {
                CurrentViewModel = viewModel;
                // Handlers see the new CurrentViewModel before its Start runs, and all of it
                // happens under a wait cursor.
                CurrentViewModelChanged?.Invoke(this, CurrentViewModel);
                CurrentViewModel.Start();
            }
        }
    }
}
