// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

/// <summary>顧客（customers）と鑑定記録（reading_sessions）を SQLite に保存する。</summary>
public sealed class SqliteCustomerRepository(ISqliteConnectionFactory connections) : ICustomerRepository
{
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS customers (
                customer_id  TEXT PRIMARY KEY,
                display_name TEXT NOT NULL,
                kana         TEXT NOT NULL,
                birth_date   TEXT NOT NULL,
                birth_time   TEXT NULL,
                gender       INTEGER NOT NULL,
                birth_place  TEXT NOT NULL,
                memo         TEXT NOT NULL,
                created_at   TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS reading_sessions (
                session_id  TEXT PRIMARY KEY,
                customer_id TEXT NOT NULL,
                rule_set_id TEXT NOT NULL,
                theme       TEXT NOT NULL,
                created_at  TEXT NOT NULL);
            CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer ON reading_sessions (customer_id, created_at);
            """;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            SELECT c.customer_id, c.display_name, c.kana, c.birth_date, c.birth_time, c.gender,
                   (SELECT s.theme FROM reading_sessions s WHERE s.customer_id = c.customer_id
                    ORDER BY s.created_at DESC, s.rowid DESC LIMIT 1)
            FROM customers c
            WHERE $keyword = '' OR c.display_name LIKE $pattern ESCAPE '\' OR c.kana LIKE $pattern ESCAPE '\'
            ORDER BY c.created_at DESC, c.rowid DESC
            LIMIT $limit OFFSET $offset
            """;
        string keyword = (query.Keyword ?? string.Empty).Trim();
        string escaped = keyword.Replace(@"\", @"\\").Replace("%", @"\%").Replace("_", @"\_");
        command.Parameters.AddWithValue("$keyword", keyword);
        command.Parameters.AddWithValue("$pattern", "%" + escaped + "%");
        command.Parameters.AddWithValue("$limit", query.Limit);
        command.Parameters.AddWithValue("$offset", query.Offset);
        var rows = new List<CustomerListItemDto>();
        await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            rows.Add(new CustomerListItemDto(
                reader.GetString(0),
                reader.GetString(1),
                reader.GetString(2),
                DateOnly.ParseExact(reader.GetString(3), "yyyy-MM-dd", CultureInfo.InvariantCulture),
                reader.IsDBNull(4) ? null : TimeOnly.ParseExact(reader.GetString(4), "HH:mm:ss", CultureInfo.InvariantCulture),
                (Gender)reader.GetInt32(5),
                reader.IsDBNull(6) ? null : reader.GetString(6)));
        }
        return rows;
    }

    public async Task AddAsync(CustomerDetailDto customer, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO customers (customer_id, display_name, kana, birth_date, birth_time, gender, birth_place, memo, created_at)
            VALUES ($id, $name, $kana, $birthDate, $birthTime, $gender, $birthPlace, $memo, $createdAt)
            """;
        AddCustomerParameters(command, customer);
        command.Parameters.AddWithValue("$createdAt", SqliteTime.ToUtcText(DateTimeOffset.UtcNow));
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task UpdateAsync(CustomerDetailDto customer, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            UPDATE customers SET display_name = $name, kana = $kana, birth_date = $birthDate, birth_time = $birthTime,
                gender = $gender, birth_place = $birthPlace, memo = $memo
            WHERE customer_id = $id
            """;
        AddCustomerParameters(command, customer);
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task DeleteAsync(string customerId, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            DELETE FROM reading_sessions WHERE customer_id = $id;
            DELETE FROM customers WHERE customer_id = $id;
            """;
        command.Parameters.AddWithValue("$id", customerId);
        await command.ExecuteNonQueryAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
    }

    public async Task AddReadingSessionAsync(ReadingSessionDto session, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO reading_sessions (session_id, customer_id, rule_set_id, theme, created_at)
            VALUES ($id, $customerId, $ruleSetId, $theme, $createdAt)
            """;
        command.Parameters.AddWithValue("$id", session.SessionId);
        command.Parameters.AddWithValue("$customerId", session.CustomerId);
        command.Parameters.AddWithValue("$ruleSetId", session.RuleSetId);
        command.Parameters.AddWithValue("$theme", session.Theme);
        command.Parameters.AddWithValue("$createdAt", SqliteTime.ToUtcText(session.CreatedAt));
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            SELECT session_id, customer_id, rule_set_id, theme, created_at FROM reading_sessions
            WHERE customer_id = $customerId
            ORDER BY created_at DESC, rowid DESC
            LIMIT $limit
            """;
        command.Parameters.AddWithValue("$customerId", customerId);
        command.Parameters.AddWithValue("$limit", limit);
        var rows = new List<ReadingSessionDto>();
        await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            rows.Add(new ReadingSessionDto(
                reader.GetString(0),
                reader.GetString(1),
                reader.GetString(2),
                reader.GetString(3),
                SqliteTime.FromUtcText(reader.GetString(4))));
        }
        return rows;
    }

    private static void AddCustomerParameters(SqliteCommand command, CustomerDetailDto customer)
    {
        command.Parameters.AddWithValue("$id", customer.CustomerId);
        command.Parameters.AddWithValue("$name", customer.DisplayName);
        command.Parameters.AddWithValue("$kana", customer.Kana);
        command.Parameters.AddWithValue("$birthDate", customer.BirthDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("$birthTime",
            customer.BirthTime is { } time ? time.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : DBNull.Value);
        command.Parameters.AddWithValue("$gender", (int)customer.Gender);
        command.Parameters.AddWithValue("$birthPlace", customer.BirthPlace);
        command.Parameters.AddWithValue("$memo", customer.Memo);
    }
}
