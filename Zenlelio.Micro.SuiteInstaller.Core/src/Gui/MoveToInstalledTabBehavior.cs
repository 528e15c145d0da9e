/*
 * Declares a class with only a parameterless constructor and no other members.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Gui
{
    public class MoveToInstalledTabBehavior
    {
        public MoveToInstalledTabBehavior()
        { }
    }
}
