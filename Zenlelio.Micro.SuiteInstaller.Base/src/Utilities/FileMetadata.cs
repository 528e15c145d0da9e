/*
 * Header details of a remote file plus the HTTP status returned.
 */
using System.Net;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities;

public record FileMetadata(DateTimeOffset LastModified, long Length, string MD5Hash, HttpStatusCode StatusCode);
