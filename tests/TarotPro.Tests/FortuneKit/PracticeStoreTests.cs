/*
 * Appointments and revenue through the practice use cases over the SQLite repository.
 */
using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;

namespace TarotPro.Tests.FortuneKit;

public sealed class PracticeStoreTests : IDisposable
{
    private readonly TempFolder _temp = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public async Task Appointments_AreListed_AndSummedIntoRevenue()
    {
        var repository = new SqlitePracticeRepository(new SqliteConnectionFactory(new SqliteDataOptions(_temp.File("p.db"), "k")));
        await new InitializePracticeStoreUseCase(repository).ExecuteAsync();
        var now = DateTimeOffset.Now;
        // One second past midnight on the 1st, so it falls inside this month.
        var thisMonth = new DateTimeOffset(new DateTime(now.Year, now.Month, 1, 0, 0, 1, DateTimeKind.Local));
        // Noon on the 1st of last month, well inside last month's range.
        var lastMonth = new DateTimeOffset(new DateTime(now.Year, now.Month, 1, 12, 0, 0, DateTimeKind.Local).AddMonths(-1));
        var create = new CreateAppointmentUseCase(repository);
        await create.ExecuteAsync(new("A", lastMonth, 3000, "恋愛", "予約", ""));
        await create.ExecuteAsync(new("B", thisMonth, 5000, "仕事", "予約", null));
        // Booked in another offset: stored with its own clock time, counted by the instant.
        var future = now.AddDays(40).ToOffset(TimeSpan.FromHours(-5));
        await create.ExecuteAsync(new("C", future, 7000, "金運", "予約", "メモ"));

        var list = await new ListAppointmentsUseCase(repository).ExecuteAsync(10);
        // Listed by scheduled time, latest first: C in 40 days, then B, then A.
        Assert.Equal(new[] { "C", "B", "A" }, list.Select(a => a.CustomerName));
        // The stored time keeps its -5 hour offset instead of being converted to local time.
        Assert.Equal((future, future.Offset, "メモ"), (list[0].ScheduledAt, list[0].ScheduledAt.Offset, list[0].Memo));

        var s = await new GetRevenueSummaryUseCase(repository).ExecuteAsync();
        // This month holds only B (5000); all three sum to 3000 + 5000 + 7000 = 15000; only C lies
        // ahead.
        Assert.Equal((1, 5000L, 3, 15000L, 1), (s.MonthCount, s.MonthRevenue, s.TotalCount, s.TotalRevenue, s.UpcomingCount));

        // Three months, newest first; a month with no appointments still appears with 0 and 0.
        var months = await new GetMonthlyRevenueUseCase(repository).ExecuteAsync(3);
        Assert.Equal(new[]
        {
            new MonthlyRevenueDto(thisMonth.ToString("yyyy/MM", CultureInfo.InvariantCulture), 1, 5000),
            new MonthlyRevenueDto(lastMonth.ToString("yyyy/MM", CultureInfo.InvariantCulture), 1, 3000),
            new MonthlyRevenueDto(lastMonth.AddMonths(-1).ToString("yyyy/MM", CultureInfo.InvariantCulture), 0, 0),
        }, months);
    }
}
