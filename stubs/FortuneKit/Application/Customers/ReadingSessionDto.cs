// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Application.Customers;

/// <summary>顧客ごとの鑑定記録1件。</summary>
public sealed record ReadingSessionDto(
    string SessionId,
    string CustomerId,
    string RuleSetId,
    string Theme,
    DateTimeOffset CreatedAt);
