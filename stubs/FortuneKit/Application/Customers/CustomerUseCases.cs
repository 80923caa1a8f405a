// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Application.Customers;

/// <summary>顧客データベースの表を用意する。</summary>
public sealed class InitializeCustomerStoreUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(CancellationToken cancellationToken = default) => repository.InitializeAsync(cancellationToken);
}

/// <summary>顧客を検索する（新しく登録した順）。</summary>
public sealed class SearchCustomersUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<CustomerListItemDto>> ExecuteAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default)
        => repository.SearchAsync(query, cancellationToken);
}

/// <summary>顧客を登録し、採番した ID を含む内容を返す。</summary>
public sealed class CreateCustomerUseCase(ICustomerRepository repository)
{
    public async Task<CustomerDetailDto> ExecuteAsync(CreateCustomerRequest request, CancellationToken cancellationToken = default)
    {
        var customer = new CustomerDetailDto(
            Guid.NewGuid().ToString("N"),
            request.DisplayName,
            request.Kana,
            request.BirthDate,
            request.BirthTime,
            request.Gender,
            request.BirthPlace,
            request.Memo);
        await repository.AddAsync(customer, cancellationToken);
        return customer;
    }
}

/// <summary>顧客の登録内容を書き換える。</summary>
public sealed class UpdateCustomerUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(CustomerDetailDto customer, CancellationToken cancellationToken = default)
        => repository.UpdateAsync(customer, cancellationToken);
}

/// <summary>顧客とその鑑定記録を削除する。</summary>
public sealed class DeleteCustomerUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(string customerId, CancellationToken cancellationToken = default)
        => repository.DeleteAsync(customerId, cancellationToken);
}

/// <summary>顧客の鑑定記録を1件追加する。</summary>
public sealed class CreateReadingSessionUseCase(ICustomerRepository repository)
{
    public async Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request, CancellationToken cancellationToken = default)
    {
        var session = new ReadingSessionDto(
            Guid.NewGuid().ToString("N"),
            request.CustomerId,
            request.RuleSetId,
            request.Theme,
            DateTimeOffset.UtcNow);
        await repository.AddReadingSessionAsync(session, cancellationToken);
        return session;
    }
}

/// <summary>顧客の鑑定記録を新しい順に返す。</summary>
public sealed class ListReadingSessionsUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit, CancellationToken cancellationToken = default)
        => repository.ListReadingSessionsAsync(customerId, limit, cancellationToken);
}
