/*
 * Stores a reference to an action as its Id alone, for use in saved state; ToString returns that
 * Id.
 */
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public record ActionItemModel
{
    public ActionItemModel() { }
    public ActionItemModel(ActionBase action)
    {
        ActionId = action.Id;
    }

    public string ActionId { get; set; }

    public override string ToString()
    {
        return ActionId;
    }
}
