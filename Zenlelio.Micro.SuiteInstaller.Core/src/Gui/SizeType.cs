/*
 * Tells an actual size apart from a desired size; Actual is the default value.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.Gui
{
    public enum SizeType
    {
        Actual,
        Desired
    }
}
