// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>データベースファイルの場所と暗号化キー（データベースのパスワード）。</summary>
public sealed record SqliteDataOptions(string DatabasePath, string DatabaseKey);

/// <summary>開いた接続を渡す。</summary>
public interface ISqliteConnectionFactory
{
    Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// SQLite3 Multiple Ciphers で暗号化したデータベースへの接続。キーは接続文字列の Password
/// （開いた直後に PRAGMA key として渡される）で、キーが違えば読めない。フォルダが無ければ作る。
/// </summary>
public sealed class SqliteConnectionFactory : ISqliteConnectionFactory
{
    private static readonly Lazy<bool> Initialized = new(() =>
    {
        SQLitePCL.Batteries_V2.Init();
        return true;
    });

    private readonly SqliteDataOptions _options;
    private readonly string _connectionString;

    public SqliteConnectionFactory(SqliteDataOptions options)
    {
        _options = options;
        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = options.DatabasePath,
            Password = options.DatabaseKey,
            Mode = SqliteOpenMode.ReadWriteCreate,
        }.ToString();
    }

    public async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default)
    {
        _ = Initialized.Value;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_options.DatabasePath))!);
        var connection = new SqliteConnection(_connectionString);
        try
        {
            await connection.OpenAsync(cancellationToken);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }
}
