/*
 * Downloads one remote file in ranged chunks of at most 1 MiB, appending them to targetFile plus
 * ".tmp". After each chunk it records the byte count in targetFile plus ".dmtx", so a later task
 * can resume. PrepareTaskAsync runs first: it restores the resume offset and fetches the server's
 * size and MD5, or marks the task completed on a failing status. Start then either reports that
 * early completion or runs PerformDownload on a background task. PerformDownload retries with
 * growing waits, checks the hash, moves the file into place and signals Completed. Suspend and
 * Cancel stop the loop by changing TaskState.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using DownloadWebFileMetadataHelper = Zenlelio.Micro.SuiteInstaller.Base.Utilities.WebUtils;



namespace Zenlelio.Micro.SuiteInstaller.Core.DownloadService;



public class DownloadServiceTask : IDownloadServiceTask
{
	/// <summary>
	/// Limit on consecutive failed chunks. A successful chunk resets the count, so only an unbroken
	/// run of 16 failures ends the loop.
	/// </summary>
	private const int MaxErrorCount = 16;
	private const int ChunkSize = 1048576;
	
	private static readonly ILog logger = LoggerFactory.GetLogger();

	private readonly IDownloadService downloadService;

	private readonly IFileSystemEx fileSystem;

	private readonly IHttpClientFactory httpClientFactory;
	private readonly string mutexFilename;

	/// <summary>
	/// Replaced by the server-reported hash in PrepareTaskAsync. When it is empty, ValidateFileHash
	/// accepts the file without hashing.
	/// </summary>
	private string? md5Hash;
	private readonly string tempFilename;
	private Task? downloadTask;
	
	private TaskState taskState;
	
	/// <summary>
	/// Starts at zero with a maximum of one. Waiters block until the single Release at the end of
	/// PerformDownload or in Start's early-completion path.
	/// </summary>
	public SemaphoreSlim Completed { get; } = new SemaphoreSlim(0, 1);



	public DownloadServiceTask(IDownloadService downloadService, Uri sourceUri, long fileSize,
		string? md5Hash, string targetFile)
	{
		Id = Guid.NewGuid();

		this.downloadService = downloadService;
		this.fileSystem = ServiceLocator.GetInstance<IFileSystemEx>();
		this.httpClientFactory = ServiceLocator.GetInstance<IHttpClientFactory>();
		
		this.SourceUri = sourceUri;
		this.TargetFile = targetFile;
		this.QueueTime = DateTime.Now;
		
		this.TaskState = TaskState.Queued;

		this.mutexFilename = targetFile + ".dmtx";
		this.tempFilename = targetFile + ".tmp";

		this.DownloadResult = DownloadResult.None;

		this.TotalSize = fileSize;
		this.md5Hash = md5Hash;
	}

	public Exception? LastException { get; private set; }

	public DateTime QueueTime { get; }

	public DateTime? CompletedTime { get; private set; }

	public TimeSpan? Duration
	{
		get
		{
			if (CompletedTime == null || StartTime == null)
			{
				return null;
			}

			return CompletedTime - StartTime;
		}
	}

	public string Name => fileSystem.Path.GetFileName(SourceUri.LocalPath);

	public Uri SourceUri { get; }

	public string TargetFile { get; }
	public Guid Id { get; }

	public TaskState TaskState
	{
		get => taskState;
		// Every state change is pushed to the service as a progress report.
		private set
		{
			taskState = value;
			downloadService.ReportTaskProgress(this);
		}
	}
	
	public DownloadResult DownloadResult { get; private set; }
	public int StatusCode { get; private set; }

	public long TotalSize { get; private set; }

	public TimeSpan? EstimatedDownloadTime
	{
		get
		{
			// For example, 50 MB missing at 5 MB/s gives 10 seconds.
			long missingData = TotalSize - TotalDone;
			double? sessionSpeed = GetSessionSpeed();

			// The pattern rejects both null and zero, which avoids dividing by zero.
			if (sessionSpeed is not > 0)
			{
				return null;
			}

			return TimeSpan.FromSeconds(missingData / sessionSpeed.Value);
		}
	}

	/// <summary>
	/// Set to TotalDone in Start, so bytes restored from an earlier run do not inflate the session
	/// speed.
	/// </summary>
	public long SessionStartSize { get; set; }

	public long TotalDone { get; private set; }

	public DateTime? StartTime { get; private set; }



	public void Start()
	{
		// PrepareTaskAsync may already have completed the task with its error result (e.g. FileNotFound)
		if (this.TaskState == TaskState.Completed)
		{
			downloadService.ReportTaskCompleted(this);
			this.Completed.Release();
			return;
		}

		SessionStartSize = TotalDone;
		StartTime = DateTime.Now;
		this.TaskState = TaskState.Active;

		DownloadResult = DownloadResult.None;

		// Start returns immediately; completion is observed through Completed or the service
		// callback.
		downloadTask = Task.Factory.StartNew(PerformDownload);
	}

	/// <summary>
	/// Marking the task Completed makes the loop exit at its next check, and the wait lets
	/// PerformDownload finish. The Suspended result keeps the partial files for a later resume.
	/// </summary>
	public void Suspend()
	{
		this.TaskState = TaskState.Completed;
		DownloadResult = DownloadResult.Suspended;

		downloadTask!.Wait();
	}

	
	/// <summary>
	/// Unlike Suspend, this does not wait. The Cancelled result survives PerformDownload's result
	/// logic and leads to deletion of the partial files.
	/// </summary>
	public void Cancel()
	{
		this.TaskState = TaskState.Completed;
		DownloadResult = DownloadResult.Cancelled;
	}



	public async Task PrepareTaskAsync()
	{
 		try
		{
			var dir = fileSystem.Path.GetDirectoryName(this.TargetFile);
			if (!dir.IsNullOrEmpty())
			{
				fileSystem.Directory.CreateDirectory(dir);
			}

			this.TotalDone = await GetExistingDataAsync();

			var webFileInfo = await DownloadWebFileMetadataHelper.GetWebFileMetadataAsync(this.httpClientFactory, SourceUri);
			this.StatusCode = (int)webFileInfo.StatusCode;
			if (DownloadWebFileMetadataHelper.IsSuccess(webFileInfo.StatusCode))
			{
				this.md5Hash = webFileInfo.MD5Hash;
				this.TotalSize = webFileInfo.Length;
				this.TotalDone = await GetExistingDataAsync();
			}
			else
			{
				// A failing metadata status completes the task before Start, which then only
				// reports and signals completion.
				this.TaskState = TaskState.Completed;
				DownloadResult = DownloadWebFileMetadataHelper.ToDownloadResult(webFileInfo.StatusCode);
			}
		}
		catch (Exception exception)
		{
			// Errors here are only logged; the task stays Queued with whatever values were set
			// before the failure.
			logger.Error("Exception in PrepareTask", exception);
		}
	}
	
	
	
	private long GetFreeDiskSpace(string path)
	{
#pragma warning disable CA1031   
		try
		{
			return Zenlelio.Micro.SuiteInstaller.Core.Utilities.DownloadHelper.GetFreeDiskSpace(path);
		}
		catch (Exception exception)
		{
			logger.Error("Could not get free disk space", exception);
			TelemetryHelper.ReportException(exception);
		}
#pragma warning restore CA1031    
		// A failure reports zero free space, which PerformDownload treats as too little whenever
		// any download size is pending.
		return 0;
	}
	
	/// <summary>
	/// While active, this is bytes per second for the current session. For example, 30 MB done, 10
	/// MB at session start and 4 s elapsed give 5 MB/s. Otherwise the service's throughput is used.
	/// </summary>
	private double? GetSessionSpeed()
	{
		if (this.TaskState == TaskState.Active)
		{
			if (this.StartTime != null)
			{
				return (this.TotalDone - this.SessionStartSize) / (DateTime.Now - this.StartTime.Value).TotalSeconds;
			}
		}

		return this.downloadService.SessionThroughput;
	}
		
	private void PerformDownload()
	{
		var freeDiskSpace = GetFreeDiskSpace(TargetFile);
		// The check uses the service's total download size, not just this file's TotalSize.
		var downloadSize = this.downloadService.GetTotalDownloadSize();
		
		// Abort if the estimated download volume exceeds the available disk space
		if (freeDiskSpace < downloadSize)
		{
			// Setting Completed makes the loop skip entirely. Because the result is neither
			// Suspended nor Interrupted, the partial files are then deleted.
			this.TaskState = TaskState.Completed;
			DownloadResult = DownloadResult.OutOfDiskSpace;
			
			LastException = new DownloadServiceException(
				$@"Not enough disk space: Package size: {this.TotalSize.Readable()}; Available on download drive: {freeDiskSpace.Readable()}"
				, DownloadResult.OutOfDiskSpace);
		}
		
		var httpClient = new ProxyEnabledHttpClient();
		httpClient.Timeout = TimeSpan.FromMinutes(5);

		this.fileSystem.Directory.CreateDirectory(this.tempFilename.GetDirectoryName());
		
		var waitTime = 0;
		var errorCount = 0;
		
		// A TotalSize of zero skips downloading. That ends in UnspecifiedError, or in Interrupted
		// if earlier data exists.
		while (TotalSize > 0
			&& this.TaskState == TaskState.Active
			&& TotalDone < TotalSize
			&& errorCount < MaxErrorCount)
		{
			if (waitTime > 0)
			{
				logger.Info($"{errorCount}. retry; waiting {waitTime} ms");
				Thread.Sleep(waitTime);
			}
			
			// For example, with TotalSize 2.5 MiB and TotalDone 2 MiB, the last request asks for
			// the remaining 0.5 MiB.
			var length = Math.Min(ChunkSize, TotalSize - this.TotalDone);
			try
			{
				var message = new HttpRequestMessage(HttpMethod.Get, this.SourceUri);
				message.Headers.Range =
					new RangeHeaderValue(this.TotalDone, this.TotalDone + length);

				var response = httpClient.Send(message);
				this.StatusCode = (int)response.StatusCode;
				response.EnsureSuccessStatusCode();

				if (response.StatusCode == HttpStatusCode.PartialContent)
				{
					logger.Debug("Partial content received.");
				}

				using var stream = response.Content.ReadAsStream();
				// Append relies on GetExistingDataAsync having cut the temporary file back to
				// TotalDone, so new bytes land at the right offset.
				using var fileStream = this.fileSystem.FileStream.New(this.tempFilename, FileMode.Append);
				var buffer = new byte[stream.Length];
				var bytesRead = stream.Read(buffer, 0, buffer.Length);

				// A chunk arriving after Suspend or Cancel is discarded. A written chunk clears
				// the retry backoff.
				if (this.TaskState == TaskState.Active && bytesRead > 0)
				{
					fileStream.Write(buffer, 0, bytesRead);
					length += bytesRead;
					this.TotalDone += bytesRead;

					waitTime = 0;
					errorCount = 0;
				}

				// The recorded count is the resume point that GetExistingDataAsync reads back.
				WriteProgressToMutex(this.TotalDone);
				this.downloadService.ReportTaskProgress(this);
			}
			catch (HttpRequestException exception)
			{
				this.StatusCode = (int)(exception.StatusCode ?? 0);
				logger.Error($"Exception after {length} bytes (Code {StatusCode}).", exception);
				LastException = exception;

				errorCount += 1;
				// Each consecutive failure doubles the wait and adds 100 ms, giving 100, 300, 700,
				// 1500 ms and so on.
				waitTime = waitTime * 2 + 100;
			}
			catch (WebException exception)
			{
				this.StatusCode = exception.Response is HttpWebResponse response ? (int)response.StatusCode : -1; 
				logger.Error($"Exception after {length} bytes (Code {StatusCode}).", exception);
				LastException = exception;

				errorCount += 1;
				waitTime = waitTime * 2 + 100;
			}
			catch (Exception exception)
			{
				this.StatusCode = -1;
				logger.Error($"Exception after {length} bytes (Code {StatusCode}).", exception);
				LastException = exception;

				errorCount += 1;
				waitTime = waitTime * 2 + 100;
			}
		}

		// Only a still-unset result is derived here, so Suspended, Cancelled and OutOfDiskSpace
		// are kept.
		if (DownloadResult == DownloadResult.None)
		{
			if (TotalSize > 0
			    && TotalSize == TotalDone)
			{
				if (!ValidateFileHash(tempFilename))
				{
					DownloadResult = DownloadResult.FileCorrupted;
				}
				else
				{
					if (MoveFile(tempFilename, TargetFile))
					{
						DownloadResult = DownloadResult.OK;
					}
				}
			}
			else if (TotalDone > 0)
			{
				logger.Warn($"Download in incomplete: {TotalDone} bytes of {TotalSize} bytes downloaded.");
				DownloadResult = DownloadResult.Interrupted;
			}
			else
			{
				DownloadResult = DownloadResult.UnspecifiedError;
			}
		}
		
		// Partial and progress files are kept only for Suspended and Interrupted, the results a
		// later task can resume from.
		if (DownloadResult != DownloadResult.Suspended && DownloadResult != DownloadResult.Interrupted)
		{
			DeleteFile(tempFilename);
			DeleteFile(mutexFilename);
		}

		// State, timestamp and service callback come before the semaphore, so a waiter released by
		// Completed sees the final result.
		this.TaskState = TaskState.Completed;
		this.CompletedTime = DateTime.Now;
		
		downloadService.ReportTaskCompleted(this);

		this.Completed.Release();
	}

	/// <summary>
	/// Compares the expected and actual hashes as exact strings. A missing expected hash passes,
	/// and any exception fails.
	/// </summary>
	private bool ValidateFileHash(string filename)
	{
		try
		{
			if (string.IsNullOrEmpty(md5Hash))
			{
				return true;
			}

			var hash = this.fileSystem.GetMD5Hash(filename);
			return this.md5Hash == hash;
		}
		catch (Exception exception)
		{
			logger.Error("Exception when validating hash of the downloaded file.", exception);
		}

		return false;
	}

	private bool MoveFile(string sourceFilename, string targetFilename)
	{
		try
		{
			// The target is removed first because File.Move throws when the destination already
			// exists.
			DeleteFile(targetFilename);
			this.fileSystem.File.Move(sourceFilename, targetFilename);
			return true;
		}
		catch (Exception exception)
		{
			logger.Error("Exception when moving the downloaded file.", exception);
		}

		return false;
	}

	/// <summary>
	/// Failures are logged and reported to telemetry but never rethrown, so cleanup cannot abort
	/// completion.
	/// </summary>
	private void DeleteFile(string filename)
	{
		try
		{
			this.fileSystem.File.Delete(filename);
		}
		catch (Exception exception)
		{
			logger.Error("Exception when deleting files.", exception);
			TelemetryHelper.ReportException(exception);
		}
	}

	private void WriteProgressToMutex(long totalBytesRead)
	{
		this.fileSystem.File.WriteAllText(mutexFilename, totalBytesRead.ToString());
	}

	/// <summary>
	/// Returns the offset to resume from. It returns zero when the progress file is missing or
	/// unparseable, or when the temporary file is missing or shorter than recorded. A longer
	/// temporary file is cut back: a recorded 3145728 with 3200000 on disk truncates to 3145728.
	/// </summary>
	private async Task<long> GetExistingDataAsync()
	{
		try
		{
			if (!this.fileSystem.File.Exists(this.mutexFilename))
			{
				return 0;
			}

			var content = await this.fileSystem.File.ReadAllTextAsync(this.mutexFilename);
			if (!long.TryParse(content, out var bytesRead))
			{
				return 0;
			}

			if (!this.fileSystem.File.Exists(this.tempFilename))
			{
				return 0;
			}

			var fileInfo = this.fileSystem.FileInfo.New(this.tempFilename);
			if (fileInfo.Length < bytesRead)
			{
				return 0;
			}

			if (fileInfo.Length > bytesRead)
			{
				await using var stream = this.fileSystem.FileStream.New(this.tempFilename, FileMode.Open);
				stream.SetLength(bytesRead);
			}

			return bytesRead;
		}
		catch (Exception exception)
		{
			logger.Error("Exception in GetExistingData", exception);
			return 0;
		}
	}
}
