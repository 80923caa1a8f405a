/*
 * Customers, reading sessions, the encrypted database and its backup, through the use cases over
 * the SQLite repository as App.ConfigureServices joins them.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using FortuneKit.Security;
using Microsoft.Data.Sqlite;

namespace TarotPro.Tests.FortuneKit;

/// <summary>
/// xUnit builds a new instance for each test, so each test gets its own encrypted database file in
/// a new temp folder.
/// </summary>
public sealed class CustomerStoreTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly SqliteDataOptions _options;
    private readonly SqliteCustomerRepository _repository;

    public CustomerStoreTests()
    {
        // The second argument is the database password; the encryption test opens the file without
        // it and with a wrong one.
        _options = new SqliteDataOptions(_temp.File("Data/tarot-pro.db"), "test-key-0123456789");
        _repository = new SqliteCustomerRepository(new SqliteConnectionFactory(_options));
        // Constructors cannot await, so the store is set up synchronously before any test runs.
        new InitializeCustomerStoreUseCase(_repository).ExecuteAsync().GetAwaiter().GetResult();
    }

    public void Dispose() => _temp.Dispose();

    /// <summary>
    /// Every customer gets the same birth date, time and gender, which the search test compares
    /// against.
    /// </summary>
    private Task<CustomerDetailDto> CreateAsync(string name, string kana) =>
        new CreateCustomerUseCase(_repository).ExecuteAsync(
            new(name, kana, new DateOnly(1985, 6, 15), new TimeOnly(9, 30), Gender.Female, "", ""));

    private Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(string keyword) =>
        new SearchCustomersUseCase(_repository).ExecuteAsync(new CustomerSearchQuery(keyword, 100, 0));

    [Fact]
    public async Task Customers_AreCreatedSearchedUpdatedAndDeleted()
    {
        var hanako = await CreateAsync("山田 花子", "やまだ はなこ");
        await CreateAsync("佐藤 太郎", "さとう たろう");

        // A kana keyword finds the customer, and the list item carries the birth data and gender
        // given at creation.
        var found = Assert.Single(await SearchAsync("はなこ"));
        Assert.Equal((hanako.CustomerId, new DateOnly(1985, 6, 15), (TimeOnly?)new TimeOnly(9, 30), Gender.Female),
            (found.CustomerId, found.BirthDate, found.BirthTime, found.Gender));
        // An empty keyword matches every customer.
        Assert.Equal(2, (await SearchAsync("")).Count);
        // "%" is expected to match nothing, so it must not act as a SQL LIKE wildcard, which would
        // match both customers.
        Assert.Empty(await SearchAsync("%"));

        // Only DisplayName changes; a search on the new surname shows the update was stored.
        await new UpdateCustomerUseCase(_repository).ExecuteAsync(hanako with { DisplayName = "鈴木 花子" });
        Assert.Equal("鈴木 花子", Assert.Single(await SearchAsync("鈴木")).DisplayName);

        await new DeleteCustomerUseCase(_repository).ExecuteAsync(hanako.CustomerId);
        Assert.Equal("佐藤 太郎", Assert.Single(await SearchAsync("")).DisplayName);
    }

    [Fact]
    public async Task ReadingSessions_AreListedPerCustomer_NewestFirst()
    {
        var a = await CreateAsync("山田 花子", "やまだ はなこ");
        var b = await CreateAsync("佐藤 太郎", "さとう たろう");
        var create = new CreateReadingSessionUseCase(_repository);
        // Customer a gets 恋愛 then 金運, with b's session in between; b's session must not appear in
        // a's list.
        await create.ExecuteAsync(new(a.CustomerId, "TAROT_ONE_ORACLE", "恋愛"));
        await create.ExecuteAsync(new(b.CustomerId, "TAROT_THREE_PPF", "仕事"));
        await create.ExecuteAsync(new(a.CustomerId, "TAROT_CELTIC_CROSS", "金運"));

        var sessions = await new ListReadingSessionsUseCase(_repository).ExecuteAsync(a.CustomerId, 10);

        Assert.Equal(new[] { "金運", "恋愛" }, sessions.Select(s => s.Theme));
        // The search item's last-reading theme follows the newest session.
        Assert.Equal("金運", (await SearchAsync("はなこ"))[0].LastReadingTheme);
    }

    [Fact]
    public async Task EncryptedDatabase_CannotBeOpenedWithoutItsKey()
    {
        await CreateAsync("山田 花子", "やまだ はなこ");

        // Both a missing password and a wrong one must fail.
        foreach (string? password in new[] { null, "wrong-key" })
        {
            using var connection = new SqliteConnection(
                new SqliteConnectionStringBuilder { DataSource = _options.DatabasePath, Password = password }.ToString());
            // The failure may surface at Open or only at the first query, so both sit inside the
            // recorded block.
            var ex = Record.Exception(() =>
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT COUNT(*) FROM customers";
                command.ExecuteScalar();
            });
            Assert.IsType<SqliteException>(ex);
        }
        // After the failed attempts the database still opens with the right key through the
        // repository.
        Assert.Single(await SearchAsync(""));
    }

    [Fact]
    public async Task Backup_ThenRestore_BringsBackADeletedCustomer()
    {
        var hanako = await CreateAsync("山田 花子", "やまだ はなこ");
        var backup = new EncryptedBackupService(_options.DatabasePath, new BackupFormatOptions("TAROT_BACKUP_V1", "TarotProBackup", "tarot-pro"));
        // The backup is written under the Backups folder and its path comes back in the result.
        var created = new CreateBackupUseCase(backup).Execute(_temp.File("Backups"));

        await new DeleteCustomerUseCase(_repository).ExecuteAsync(hanako.CustomerId);
        Assert.Empty(await SearchAsync(""));

        // After restoring, the customer deleted since the backup is found again under the same id.
        new RestoreBackupUseCase(backup).Execute(created.OutputPath);
        Assert.Equal(hanako.CustomerId, Assert.Single(await SearchAsync("")).CustomerId);
    }
}
