/*
 * Exception carrying a DownloadResult with its message, as DownloadServiceTask records for an
 * out-of-disk-space failure.
 */
using System;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;

namespace Zenlelio.Micro.SuiteInstaller.Core.DownloadService;

internal class DownloadServiceException : ApplicationException
{
    public DownloadServiceException(string message, DownloadResult result,
        Exception? innerException = null)
        : base(message, innerException)
    {
        Result = result;
    }

    public DownloadResult Result { get; }
}
