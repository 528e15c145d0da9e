/*
 * Verifies the package downloads under a folder. It finds every *.downloadMutex file in the tree
 * and sizes the directory holding each one. It then checks them one by one with
 * PackagePreparationService.IsDownloadValid and prints progress weighted by size. A missing folder
 * or any failed check returns FilePreparationStageFailed. Success is returned otherwise, including
 * when no mutex files are found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.CLI;

internal class VerifyProcessor : Processor
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    private readonly VerifyOptions options;

    public VerifyProcessor(VerifyOptions verifyOptions)
    {
        options = verifyOptions;
        OutputWriter.WriteInfo("verify downloaded packages in: '" + verifyOptions.DownloadPath + "'\n");
    }

    public override string UseCase => StringResources.VerifyingDownloadedFiles;

    public async Task<ResultCode> VerifyProducts()
    {
        if (!Directory.Exists(options.DownloadPath))
        {
            OutputWriter.WriteError("Directory does not exists: '" + options.DownloadPath + "'");
            return ResultCode.FilePreparationStageFailed;
        }

        Dictionary<FileInfo, long> mutexFilesWithDirectorySizes = this.GetMutexFilesWithDirectorySize(options.DownloadPath);

        if (mutexFilesWithDirectorySizes.Count == 0)
        {
            OutputWriter.WriteSuccess("No mutex files found in directory '" + options.DownloadPath + "' and it's sub-directories.");
            return ResultCode.Success;
        }

        // A directory holding two mutex files is counted twice, once for each file, so the total
        // can exceed the folder's real size.
        var sumOfBytesToVerify = mutexFilesWithDirectorySizes.Values.Sum();

        OutputWriter.WriteInfo($"Start verifying {sumOfBytesToVerify.Readable()}  in {mutexFilesWithDirectorySizes.Count} directories... ");

        long bytesVerified = 0;
        var failed = new List<string>();
        foreach (var keyValuePair in mutexFilesWithDirectorySizes)
        {
            var file = keyValuePair.Key;
            var directorySize = keyValuePair.Value;

            OutputWriter.WriteInfo("verifying '" + Path.GetFileNameWithoutExtension(file.Name) + "'...");
            OutputWriter.WriteInfo("\tdirectory name: '" + file.DirectoryName + "'");
            OutputWriter.WriteInfo("\tdirectory size: " + directorySize.Readable());
            // The blocking check runs on the thread pool but is awaited before the next one, so
            // directories are verified one at a time.
            if (await Task.Run(() => PackagePreparationService.IsDownloadValid(file.FullName)))
            {
                OutputWriter.WriteInfo("'" + file.Name + "' verification was successful.");
            }
            else
            {
                OutputWriter.WriteError("'" + file.Name + "' verification failed.");
                failed.Add(file.FullName);
            }

            bytesVerified += directorySize;
            // Progress is weighted by directory size. Example: after directories of 30 and 70
            // bytes out of 100, it shows 30% then 100%. A total of zero shows 100%.
            var percentComplete = sumOfBytesToVerify == 0 ? 100 : (int)(100 * bytesVerified / sumOfBytesToVerify);
            OutputWriter.WriteInfo($"{percentComplete}% of the verification is done.\n");
        }

        // A failure does not stop the loop. Every directory is checked first, then all failures
        // are listed together.
        if (failed.Any())
        {
            OutputWriter.WriteError($"verification of {failed.Count} mutex file(s) failed:");
            foreach (string file in failed)
            {
                OutputWriter.WriteError(file);
            }

            return ResultCode.FilePreparationStageFailed;
        }

        OutputWriter.WriteInfo($"Verification of {mutexFilesWithDirectorySizes.Count} directory(s) succeeds!");

        return ResultCode.Success;
    }

    /// <summary>
    /// The search covers all subdirectories. Each mutex file maps to the summed length of the files
    /// directly in its own folder, the mutex file included. For example, a folder with files of 10
    /// and 90 bytes plus a 5-byte mutex file gives 105. Files whose Directory is null are left out.
    /// </summary>
    private Dictionary<FileInfo, long> GetMutexFilesWithDirectorySize(string downloadPath)
    {
        var mutexFilesWithDirectorySizes = new Dictionary<FileInfo, long>();

        var mutexFiles = Directory.GetFiles(downloadPath, "*.downloadMutex", SearchOption.AllDirectories);
        foreach (var mutexFile in mutexFiles)
        {
            var fileInfo = new FileInfo(mutexFile);

            if (fileInfo.Directory == null)
            {
                continue;
            }

            // EnumerateFiles without options lists only the top level of the folder, so nested
            // subfolders are not counted.
            long directorySize = fileInfo.Directory.EnumerateFiles().Sum(f => f.Length);

            mutexFilesWithDirectorySizes.Add(fileInfo, directorySize);
        }

        return mutexFilesWithDirectorySizes;
    }
}
