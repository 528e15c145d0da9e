/*
 * The base contract for managers is one parameterless Initialize call; several manager interfaces
 * here extend it.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface IManager
    {
        void Initialize();
    }
}
