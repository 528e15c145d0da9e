/*
 * Evaluates a received value against an operation and criterion taken from metadata, on behalf of
 * concrete decision points that supply the value. Compare tries three forms in order: a
 * System.Version comparison, then an integer comparison, then an ordinal string comparison. It
 * uses the first form in which both sides parse, and only the string form supports StartsWith.
 * Subclasses call Compare with whatever they read and may widen IsValid.
 */
using System;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints;



/// <summary>
/// Class for comparing versions
/// </summary>
public abstract class DecisionPoint
{
	/// <summary>
	/// With null metadata, Key, Criteria and Operation all keep their default values.
	/// </summary>
	protected DecisionPoint(DecisionPointMetadata? metadata)
	{
		if (metadata != null)
		{
			this.Key = metadata.Key;
			this.Operation = metadata.Operation;
			this.Criteria = metadata.Criteria;
		}
	}
		
		

	/// <summary>
	/// Exists needs no criterion, and every other known operation needs a non-empty Criteria.
	/// </summary>
	public virtual bool IsValid => this.Operation != Operation.Unknown
		&& (this.Operation == Operation.Exists || !string.IsNullOrEmpty(this.Criteria));
		
		
	protected string Key { get; set; }
	protected string Criteria { get; set; }
	protected Operation Operation { get; }
		
		
	public bool Compare(object? receivedValue)
	{
		// A null value never matches, and neither does a value whose text is exactly "restart".
		// This holds even for Exists.
		if (receivedValue == null
		    || receivedValue.ToString() == "restart")
		{
			return false;
		}

		if (Operation == Operation.Exists)
		{
			return true;
		}

		var receivedValueAsString = ToString(receivedValue);

		if (Criteria == null)
		{
			return receivedValueAsString == null;
		}

		// Version.TryParse needs at least major.minor. So "10.0.1" against "9.0" compares as
		// versions and is true for Greater, whereas an ordinal string comparison would rank
		// "10.0.1" lower.
		var receivedValueAsVersion = ToVersion(receivedValueAsString);
		var criteriaAsVersion = ToVersion(Criteria);

		if (receivedValueAsVersion != null
		    && criteriaAsVersion != null)
		{
			return Compare(receivedValueAsVersion, criteriaAsVersion);
		}

		// Plain integers such as "42" fail version parsing and land here, so "42" Greater "7" is
		// true numerically.
		var receivedValueAsInt = ToInt(receivedValue);
		var criteriaAsInt = ToInt(Criteria);

		if (receivedValueAsInt != null
		    && criteriaAsInt != null)
		{
			// ReSharper disable once PossibleInvalidOperationException
			return Compare(receivedValueAsInt.Value, criteriaAsInt.Value);
		}

		// Remaining text compares ordinally and case-sensitively. StartsWith is only evaluated
		// here: if both sides parsed as versions or integers, it falls to the switch default and
		// yields false.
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
			Operation.Equal => a == b,
			Operation.NotEqual => a != b,
			Operation.Greater => a > b,
			Operation.GreaterEqual => a >= b,
			Operation.Lower => a < b,
			Operation.LowerEqual => a <= b,
			_ => false
		};
	}
		
	private bool Compare(int a, int b)
	{
		return this.Operation switch
		{
			Operation.Equal => a == b,
			Operation.NotEqual => a != b,
			Operation.Greater => a > b,
			Operation.GreaterEqual => a >= b,
			Operation.Lower => a < b,
			Operation.LowerEqual => a <= b,
			_ => false
		};
	}
		
	private bool Compare(string a, string b)
	{
		return this.Operation switch
		{
			Operation.Equal => a == b,
			Operation.NotEqual => a != b,
			Operation.Greater => StringComparer.Ordinal.Compare(a, b) > 0,
			Operation.GreaterEqual => StringComparer.Ordinal.Compare(a, b) >= 0,
			Operation.Lower => StringComparer.Ordinal.Compare(a, b) < 0,
			Operation.LowerEqual => StringComparer.Ordinal.Compare(a, b) <= 0,
			Operation.StartsWith => a.StartsWith(b),
			_ => false
		};
	}
}
