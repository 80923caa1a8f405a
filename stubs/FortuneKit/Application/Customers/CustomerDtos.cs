// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>顧客検索の条件。キーワードは氏名・かなの部分一致（空なら全件）。</summary>
public sealed record CustomerSearchQuery(string Keyword, int Limit, int Offset);

/// <summary>顧客一覧の1行。LastReadingTheme は最新の鑑定記録のテーマ（無ければ null）。</summary>
public sealed record CustomerListItemDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string? LastReadingTheme);

/// <summary>顧客登録の入力。</summary>
public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string BirthPlace,
    string Memo);

/// <summary>顧客1件の全項目（登録結果・更新の入力）。</summary>
public sealed record CustomerDetailDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string BirthPlace,
    string Memo);

/// <summary>鑑定記録の追加の入力。</summary>
public sealed record CreateReadingSessionRequest(string CustomerId, string RuleSetId, string Theme);

/// <summary>顧客と鑑定記録の保存先。</summary>
public interface ICustomerRepository
{
    Task InitializeAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default);
    Task AddAsync(CustomerDetailDto customer, CancellationToken cancellationToken = default);
    Task UpdateAsync(CustomerDetailDto customer, CancellationToken cancellationToken = default);
    Task DeleteAsync(string customerId, CancellationToken cancellationToken = default);
    Task AddReadingSessionAsync(ReadingSessionDto session, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit, CancellationToken cancellationToken = default);
}
