// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Practice;

/// <summary>
/// 予約（appointments）を SQLite に保存する。予約日時は予約した時の時差つき（scheduled_at）と、
/// 並べ替え・期間集計用の UTC（scheduled_utc）の両方で持つ。
/// </summary>
public sealed class SqlitePracticeRepository(ISqliteConnectionFactory connections) : IPracticeRepository
{
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS appointments (
                appointment_id TEXT PRIMARY KEY,
                customer_name  TEXT NOT NULL,
                scheduled_at   TEXT NOT NULL,
                scheduled_utc  TEXT NOT NULL,
                fee            INTEGER NOT NULL,
                theme          TEXT NOT NULL,
                status         TEXT NOT NULL,
                memo           TEXT NULL);
            CREATE INDEX IF NOT EXISTS ix_appointments_scheduled ON appointments (scheduled_utc);
            """;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task AddAsync(AppointmentDto appointment, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO appointments (appointment_id, customer_name, scheduled_at, scheduled_utc, fee, theme, status, memo)
            VALUES ($id, $name, $at, $utc, $fee, $theme, $status, $memo)
            """;
        command.Parameters.AddWithValue("$id", appointment.AppointmentId);
        command.Parameters.AddWithValue("$name", appointment.CustomerName);
        command.Parameters.AddWithValue("$at", appointment.ScheduledAt.ToString("o", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("$utc", SqliteTime.ToUtcText(appointment.ScheduledAt));
        command.Parameters.AddWithValue("$fee", appointment.Fee);
        command.Parameters.AddWithValue("$theme", appointment.Theme);
        command.Parameters.AddWithValue("$status", appointment.Status);
        command.Parameters.AddWithValue("$memo", (object?)appointment.Memo ?? DBNull.Value);
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            SELECT appointment_id, customer_name, scheduled_at, fee, theme, status, memo FROM appointments
            ORDER BY scheduled_utc DESC, rowid DESC
            LIMIT $limit
            """;
        command.Parameters.AddWithValue("$limit", limit);
        var rows = new List<AppointmentDto>();
        await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            rows.Add(new AppointmentDto(
                reader.GetString(0),
                reader.GetString(1),
                DateTimeOffset.ParseExact(reader.GetString(2), "o", CultureInfo.InvariantCulture),
                reader.GetInt32(3),
                reader.GetString(4),
                reader.GetString(5),
                reader.IsDBNull(6) ? null : reader.GetString(6)));
        }
        return rows;
    }

    public async Task<(int Count, long Revenue)> SumAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await connections.OpenAsync(cancellationToken);
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            SELECT COUNT(*), COALESCE(SUM(fee), 0) FROM appointments
            WHERE scheduled_utc >= $from AND scheduled_utc < $to
            """;
        command.Parameters.AddWithValue("$from", SqliteTime.ToUtcText(from));
        command.Parameters.AddWithValue("$to", SqliteTime.ToUtcText(to));
        await using SqliteDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
        await reader.ReadAsync(cancellationToken);
        return (reader.GetInt32(0), reader.GetInt64(1));
    }
}
