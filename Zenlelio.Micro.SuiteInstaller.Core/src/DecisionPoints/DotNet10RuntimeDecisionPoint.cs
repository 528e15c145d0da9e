/*
 * Decides whether a named runtime folder exists under Program Files\dotnet\shared, optionally also
 * comparing the highest installed 10.x version against the criterion. The constructor splits Key
 * into the folder name and an optional "#ProductVersion" suffix, and IsValid requires that the
 * split succeeded. IsTrue checks the folder and, if the suffix was present, passes
 * GetInstalledVersion's result to the base Compare.
 */
using System;
using System.IO;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints;

public class DotNet10RuntimeDecisionPoint : DecisionPoint, IDecisionPoint
{
	public const string Name = nameof(DotNet10RuntimeDecisionPoint);

	private const int MajorVersion = 10;

	private string? runtimeType;

	private bool checkProductVersion;

	public DotNet10RuntimeDecisionPoint(DecisionPointMetadata? metadata) : base(metadata)
	{
		try
		{
			var key = this.Key;

			// A Key such as "X#ProductVersion" yields folder "X" with version checking; without
			// the suffix, only folder existence counts. A null Key throws here and the exception
			// is swallowed, leaving runtimeType null so IsValid is false.
			if (key.EndsWith("#ProductVersion"))
			{
				this.checkProductVersion = true;
				key = key.Substring(0, key.Length - "#ProductVersion".Length);
			}
			
			this.runtimeType = key;
		}
		catch
		{
			// ignore
		}
	}



	public override bool IsValid => base.IsValid && this.runtimeType != null;



	public bool IsTrue()
	{
		try
		{
			if (!this.IsValid)
			{
				return false;
			}

			var dotnetPath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
				"dotnet",
				"shared",
				this.runtimeType!);

			var di = new DirectoryInfo(dotnetPath);

			if (!di.Exists)
			{
				return false;
			}

			if (this.checkProductVersion)
			{
				var productVersion = this.GetInstalledVersion();
				return this.Compare(productVersion);
			}

			// Without the suffix, Operation and Criteria matter only through IsValid.
			return true;
		}
		catch
		{
			return false;
		}
	}
	
	private string? GetInstalledVersion()
	{
		var dotnetPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
			"dotnet",
			"shared",
			this.runtimeType!);

		var di = new DirectoryInfo(dotnetPath);

		if (!di.Exists)
		{
			return null;
		}
		
		// For example, subfolders 8.0.5, 10.0.1 and 10.0.12 yield 10.0.12. Names that are not
		// versions, or that have another major, are ignored. If none remain, the result is null,
		// which Compare rejects.
		var versions = di
			.EnumerateDirectories()
			.Select(dir => Version.TryParse(dir.Name, out var version) ? version : null)
			.Where(version => version != null)
			.Where(version => version!.Major == MajorVersion)
			.ToArray();

		if (!versions.Any())
		{
			return null;
		}

		return versions.Max()!.ToString();
	}
}
