/*
 * Comparison operators for a decision point; Unknown is the default zero value.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Enums;

public enum Operation
{
    Unknown,
    Equal,
    NotEqual,
    Greater,
    GreaterEqual,
    Lower,
    LowerEqual,
    StartsWith,
    Exists
}
