// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Globalization;

namespace FortuneKit.Application.Practice;

/// <summary>予約登録の入力。</summary>
public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string? Memo);

/// <summary>売上の集計：今月（予約日が今月）・通算の件数と売上、今後の予約件数。</summary>
public sealed record RevenueSummaryDto(int MonthCount, long MonthRevenue, int TotalCount, long TotalRevenue, int UpcomingCount);

/// <summary>月別売上の1行（Month は yyyy/MM）。</summary>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);

/// <summary>予約の保存先。</summary>
public interface IPracticeRepository
{
    Task InitializeAsync(CancellationToken cancellationToken = default);
    Task AddAsync(AppointmentDto appointment, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit, CancellationToken cancellationToken = default);

    /// <summary>予約日時が [from, to) の予約の件数と料金合計。</summary>
    Task<(int Count, long Revenue)> SumAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default);
}

/// <summary>予約データベースの表を用意する。</summary>
public sealed class InitializePracticeStoreUseCase(IPracticeRepository repository)
{
    public Task ExecuteAsync(CancellationToken cancellationToken = default) => repository.InitializeAsync(cancellationToken);
}

/// <summary>予約を登録する。</summary>
public sealed class CreateAppointmentUseCase(IPracticeRepository repository)
{
    public async Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request, CancellationToken cancellationToken = default)
    {
        var appointment = new AppointmentDto(
            Guid.NewGuid().ToString("N"),
            request.CustomerName,
            request.ScheduledAt,
            request.Fee,
            request.Theme,
            request.Status,
            request.Memo);
        await repository.AddAsync(appointment, cancellationToken);
        return appointment;
    }
}

/// <summary>予約を予約日時の新しい順に返す。</summary>
public sealed class ListAppointmentsUseCase(IPracticeRepository repository)
{
    public Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit, CancellationToken cancellationToken = default)
        => repository.ListAsync(limit, cancellationToken);
}

/// <summary>今月・通算の売上と今後の予約件数を集計する（月は PC の現地時刻で区切る）。</summary>
public sealed class GetRevenueSummaryUseCase(IPracticeRepository repository)
{
    public async Task<RevenueSummaryDto> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        DateTimeOffset now = DateTimeOffset.Now;
        DateTimeOffset monthStart = RevenueMonths.StartOf(now.Year, now.Month);
        var month = await repository.SumAsync(monthStart, RevenueMonths.StartOf(now.Year, now.Month, 1), cancellationToken);
        var total = await repository.SumAsync(DateTimeOffset.MinValue, DateTimeOffset.MaxValue, cancellationToken);
        var upcoming = await repository.SumAsync(now, DateTimeOffset.MaxValue, cancellationToken);
        return new RevenueSummaryDto(month.Count, month.Revenue, total.Count, total.Revenue, upcoming.Count);
    }
}

/// <summary>今月から遡って指定月数の月別売上を、新しい月から順に返す（予約の無い月も 0 件で含む）。</summary>
public sealed class GetMonthlyRevenueUseCase(IPracticeRepository repository)
{
    public async Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months, CancellationToken cancellationToken = default)
    {
        DateTimeOffset now = DateTimeOffset.Now;
        var rows = new List<MonthlyRevenueDto>();
        for (int i = 0; i < months; i++)
        {
            DateTimeOffset start = RevenueMonths.StartOf(now.Year, now.Month, -i);
            var sum = await repository.SumAsync(start, RevenueMonths.StartOf(now.Year, now.Month, 1 - i), cancellationToken);
            rows.Add(new MonthlyRevenueDto(start.ToString("yyyy/MM", CultureInfo.InvariantCulture), sum.Count, sum.Revenue));
        }
        return rows;
    }
}

internal static class RevenueMonths
{
    /// <summary>year/month から addMonths ずらした月の1日 0:00（現地時刻）。</summary>
    public static DateTimeOffset StartOf(int year, int month, int addMonths = 0) =>
        new(new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(addMonths));
}
