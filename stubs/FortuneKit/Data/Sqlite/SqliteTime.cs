// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Globalization;

namespace FortuneKit.Data.Sqlite;

/// <summary>日時を UTC の固定幅文字列で保存する（文字列の大小が時刻の前後と一致する）。</summary>
internal static class SqliteTime
{
    private const string UtcFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'";

    public static string ToUtcText(DateTimeOffset value) =>
        value.UtcDateTime.ToString(UtcFormat, CultureInfo.InvariantCulture);

    public static DateTimeOffset FromUtcText(string text) =>
        new(DateTime.SpecifyKind(DateTime.ParseExact(text, UtcFormat, CultureInfo.InvariantCulture), DateTimeKind.Utc));
}
