// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Domain;

/// <summary>性別。</summary>
public enum Gender
{
    Unspecified,
    Male,
    Female,
}
