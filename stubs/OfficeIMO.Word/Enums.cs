// Stand-in for the enums of the OfficeIMO.Word package (not served here) that Core's report uses.
namespace OfficeIMO.Word;

/// <summary>Capitals of a run; the report asks for none.</summary>
public enum CapsStyle
{
    None
}

/// <summary>Page size of the document's section.</summary>
public enum WordPageSize
{
    A4
}

/// <summary>The Word version whose layout rules the document asks for.</summary>
public enum CompatibilityMode
{
    Word2003 = 11
}

/// <summary>Built-in table look.</summary>
public enum WordTableStyle
{
    TableGrid
}
