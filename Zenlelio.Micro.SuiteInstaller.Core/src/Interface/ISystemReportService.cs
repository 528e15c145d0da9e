/*
 * Supplies a report file name and asynchronously creates a system report for a given file name,
 * returning a string.
 */
using System.Threading.Tasks;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ISystemReportService
    {
        string CreateSystemReportFileName();

        Task<string> CreateSystemReport(string filename);
    }
}
