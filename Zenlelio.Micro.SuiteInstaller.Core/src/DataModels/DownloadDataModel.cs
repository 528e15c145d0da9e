/*
 * Works out the file name and effective location of a download from its URL. The name comes from a
 * filename="..." part of the decoded URL, or else from the last path segment when that segment
 * contains a dot. For local-file providers, the download maps to a hash-named folder beside the
 * provider file; for all others, the URL itself is used. An exception during construction only
 * leaves IsValid false.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.DataModels;

public class DownloadDataModel
{
    private readonly string downloadUrl;

    public DownloadDataModel(string downloadUrl, DataProviderMetadata providerMetadata)
    {
        this.downloadUrl = downloadUrl;
        try
        {
            var file = TryToGetEmbeddedFileNameFromUrl(downloadUrl);
            if(file.IsNullOrEmpty())
            {
                file = TryToGetAppendedFileNameFromUrl(downloadUrl);
            }

            // Backslashes become slashes so that GetFileName strips any directory part whichever
            // separator was used; "." and ".." are rejected so the name cannot point at a
            // directory.
            file = Path.GetFileName(file.Replace('\\', '/'));
            if(file == "." || file == "..")
            {
                file = string.Empty;
            }

            FileName = file;
            FileNameWithoutExtension = FileName.GetFileNameWithoutExtension();

            if(providerMetadata != null && providerMetadata.Type == DataProviderType.LocalFile)
            {
                var localDir = providerMetadata.Url.GetDirectoryName();
                var hash = GetDownloadHash();

                IsRemote = false;
                EffectiveUri = new Uri($"{localDir}\\Downloads\\{hash}\\{FileName}");
            }
            else
            {
                IsRemote = true;
                EffectiveUri = new Uri(downloadUrl);
            }

            // Both names must be non-empty. A URL whose last segment has no dot and that has no
            // filename part produces an empty name and fails here.
            IsValid = EffectiveUri != null && !string.IsNullOrEmpty(FileName) && !string.IsNullOrEmpty(FileNameWithoutExtension);
        }
        catch
        {
            IsValid = false;
        }
    }

    public Uri EffectiveUri { get; }

    public string FileName { get; }
    public string FileNameWithoutExtension { get; }

    public bool IsRemote { get; }
    public bool IsLocal => !IsRemote;
    public bool IsValid { get; }

    public string GetTargetPath(string downloadDirectory)
    {
        return GetStorageDir(downloadDirectory).JoinPath(FileName);
    }

    public string GetStorageDir(string downloadDirectory)
    {
        return downloadDirectory.JoinPath(GetDownloadHash());
    }

    public bool IsEqual(DownloadDataModel other)
    {
        return EffectiveUri == other.EffectiveUri;
    }

    public override string ToString()
    {
        return $"{EffectiveUri} (File: {FileName}, IsValid: {IsValid})";
    }

    public override int GetHashCode()
    {
        return downloadUrl.GetHashCode();
    }

    /// <summary>
    /// Decodes the URL, then removes the filename=" prefix and every quote from the matched text;
    /// any error returns an empty string.
    /// </summary>
    private static string TryToGetEmbeddedFileNameFromUrl(string downloadUrl)
    {
        try
        {
            var urlDecoded = HttpUtility.UrlDecode(downloadUrl);

            string pattern = "filename=\".*\"";
            var match = Regex.Match(urlDecoded, pattern, RegexOptions.IgnoreCase);
            if(match.Success)
            {
                var fileName = new StringBuilder(match.Value);
                fileName.Replace("filename=\"", string.Empty);
                fileName.Replace("\"", string.Empty);

                return fileName.ToString();
            }
        }
        catch
        {
        }

        return string.Empty;
    }

    private static string TryToGetAppendedFileNameFromUrl(string downloadUrl)
    {
        try
        {
            var uri = new Uri(downloadUrl);
            var segments = uri.Segments;
            var name = segments[^1];

            // A segment without a dot is treated as a folder. For example, a last segment of
            // setup%20x.exe returns setup x.exe.
            return name.Contains('.') == true ? HttpUtility.UrlDecode(name) : string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private string GetDownloadHash() => downloadUrl.GetUrlHash();
}
