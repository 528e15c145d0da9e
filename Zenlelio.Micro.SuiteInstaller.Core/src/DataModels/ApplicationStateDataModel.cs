/*
 * Snapshot of installer state: use case, download folder, restart flag and selected product, with
 * the progress items and actions converted to plain models.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class ApplicationStateDataModel
{
    public ApplicationStateDataModel(string useCase, string downloadDirectory, bool restart, IEnumerable<ProgressItemVm> progressItems, IEnumerable<ActionBase> actions)
    {
        UseCase = useCase;
        DownloadDirectory = downloadDirectory;
        Restart = restart;

        ProgressItems = progressItems.Select(d => new ProgressItemModel(d)).ToList();
        if(ProgressItems.Any())
        {
            // Actions are recorded only when at least one progress item exists; otherwise
            // ActionItems stays null, as it also does after the parameterless constructor.
            ActionItems = actions.Select(d => new ActionItemModel(d)).ToList();
        }
    }

    public ApplicationStateDataModel()
    {
    }

    public bool Restart { get; set; }
    public string UseCase { get; set; }
    public string DownloadDirectory { get; set; }

    public IList<ProgressItemModel> ProgressItems { get; set; }
    public IList<ActionItemModel> ActionItems { get; set; }

    public ProductInfo SelectedProduct { get; set; }
}
