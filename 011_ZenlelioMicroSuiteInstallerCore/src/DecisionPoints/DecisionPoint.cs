using System;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints;



/// <summary>
/// Class for comparing versions
/// </summary>
public abstract class DecisionPoint
{
	protected DecisionPoint(DecisionPointMetadata? metadata)
	{
		if (metadata != null)
		{
			this.Key = metadata.Key;
			this.Operation = metadata.Operation;
			this.Criteria = metadata.Criteria;
		}
	}
		
		

	public virtual bool IsValid => this.Operation != Operation.None
		&& (this.Operation == Operation.IsDefined || !string.IsNullOrEmpty(this.Criteria));
		
		
	protected string Key { get; set; }
	protected string Criteria { get; set; }
	protected Operation Operation { get; }
		
		
	public bool Compare(object? receivedValue)
	{
		if (receivedValue == null
		    || receivedValue.ToString() == "restart")
		{
			return false;
		}

		if (Operation == Operation.IsDefined)
		{
			return true;
		}

		var receivedValueAsString = ToString(receivedValue);

		if (Criteria == null)
		{
			return receivedValueAsString == null;
		}

		var receivedValueAsVersion = ToVersion(receivedValueAsString);
		var criteriaAsVersion = ToVersion(Criteria);

		if (receivedValueAsVersion != null
		    && criteriaAsVersion != null)
		{
			return Compare(receivedValueAsVersion, criteriaAsVersion);
		}

		var receivedValueAsInt = ToInt(receivedValue);
		var criteriaAsInt = ToInt(Criteria);

		if (receivedValueAsInt != null
		    && criteriaAsInt != null)
		{
			// ReSharper disable once PossibleInvalidOperationException
			return Compare(receivedValueAsInt.Value, criteriaAsInt.Value);
		}

		return receivedValueAsString != null && this.Compare(receivedValueAsString, this.Criteria);
	}

	private static Version? ToVersion(string? value)
	{
		return Version.TryParse(value, out var version) ? version : null;
	}

	private static int? ToInt(object? value)
	{
		return int.TryParse(value?.ToString(), out var i) ? i : null;
	}

	private static string? ToString(object? value)
	{
		return value?.ToString();
	}

	private bool Compare(Version a, Version b)
	{
		return this.Operation switch
		{
			Operation.Equals => a == b,
			Operation.Different => a != b,
			Operation.GreaterThan => a > b,
			Operation.GreaterEquals => a >= b,
			Operation.LessThan => a < b,
			Operation.LessEquals => a <= b,
			_ => false
		};
	}
		
	private bool Compare(int a, int b)
	{
		return this.Operation switch
		{
			Operation.Equals => a == b,
			Operation.Different => a != b,
			Operation.GreaterThan => a > b,
			Operation.GreaterEquals => a >= b,
			Operation.LessThan => a < b,
			Operation.LessEquals => a <= b,
			_ => false
		};
	}
		
	private bool Compare(string a, string b)
	{
		return this.Operation switch
		{
			Operation.Equals => a == b,
			Operation.Different => a != b,
			Operation.GreaterThan => StringComparer.Ordinal.Compare(a, b) > 0,
			Operation.GreaterEquals => StringComparer.Ordinal.Compare(a, b) >= 0,
			Operation.LessThan => StringComparer.Ordinal.Compare(a, b) < 0,
			Operation.LessEquals => StringComparer.Ordinal.Compare(a, b) <= 0,
			Operation.ContainsString => a.StartsWith(b),
			_ => false
		};
	}
}
