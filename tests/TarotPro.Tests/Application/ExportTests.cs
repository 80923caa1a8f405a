/*
 * Tests three export paths: the text report exporter in plain text and RTF, the calendar exporter
 * that writes appointments within a date range to an .ics file, and the builder of an
 * appointment's preparation sheet. The first two write into Dir and then read the written file
 * back, checking it against the returned result. The third checks only the built content object,
 * once for a matched customer and once for an ambiguous match.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using TarotPro.Application.Operations;
using TarotPro.Core.Services;

namespace TarotPro.Tests.Application;

public sealed class ExportTests : TempFolder
{
    [Fact]
    public void TextExportWritesTheReadingAsTxtAndRtf()
    {
        const string text = "【総合】\n流れは穏やかに好転します。";
        ReadingLineDto[] lines = [new("カード", "現在", "愚者（正位置）", null)];

        foreach (var format in new[] { TextReportFormat.PlainText, TextReportFormat.Rtf })
        {
            var request = new TextReportExportRequest("山田 花子", "総合", "スリーカード", text, lines, Dir, format);
            var result = new TextReportExporter().Export(request);

            var written = File.ReadAllText(result.OutputPath);
            Assert.Equal(format == TextReportFormat.Rtf ? ".rtf" : ".txt", Path.GetExtension(result.OutputPath));
            // BytesWritten must equal the size of the file on disk, not the character count, and
            // the two differ for this Japanese text.
            Assert.Equal(new FileInfo(result.OutputPath).Length, result.BytesWritten);
            if (format == TextReportFormat.Rtf)
            {
                Assert.StartsWith("{\\rtf1", written);
                // The body is searched for after passing it through the builder's own escaping,
                // because the RTF file holds the escaped form rather than the raw Japanese
                // characters.
                Assert.Contains(RtfReportBuilder.EscapeRtfText("流れは穏やかに好転します。"), written);
            }
            else
            {
                Assert.Contains("流れは穏やかに好転します。", written);
                // The card line is expected as a bullet, the position name, a full-width colon and
                // the card label, taken from the second and third fields of the ReadingLineDto.
                Assert.Contains("・現在：愚者（正位置）", written);
            }
        }
    }

    [Fact]
    public void IcsExportWritesTheAppointmentsInTheRangeAtTheirLocalHour()
    {
        var noon = new DateTime(2030, 1, 15, 12, 0, 0);
        var localOffset = TimeZoneInfo.Local.GetUtcOffset(noon);
        // The second offset lies five hours from the local one. It moves down when the local
        // offset is above eight hours, which keeps it inside the ±14 hour range DateTimeOffset
        // allows: at UTC+9 it becomes UTC+4, and at UTC it becomes UTC+5.
        var otherOffset = localOffset + TimeSpan.FromHours(localOffset.TotalHours > 8 ? -5 : 5);
        var atNoon = new DateTimeOffset(noon, localOffset);
        // A-2 is 14:00 local time written in the other offset, so the expected T140000 holds only
        // if the exporter converts each start to the local zone. A-3 is ten days later.
        AppointmentDto[] appointments =
        [
            new("A-1", "山田", atNoon, 5000, "恋愛", "予約", null),
            new("A-2", "佐藤", atNoon.AddHours(2).ToOffset(otherOffset), 5000, "仕事", "予約", "初回"),
            new("A-3", "鈴木", atNoon.AddDays(10), 5000, "総合", "予約", null),
        ];

        // The range starts on the appointments' day, and A-3 lies beyond the 7 given here, so only
        // A-1 and A-2 should be written.
        var result = new IcsExporter().Export(new IcsExportRequest(appointments, new DateOnly(2030, 1, 15), 7, Dir));

        var ics = File.ReadAllText(result.OutputPath);
        Assert.Equal(2, result.EventCount);
        // Splitting on the marker yields one more piece than there are markers, hence the minus
        // one.
        Assert.Equal(2, ics.Split("BEGIN:VEVENT").Length - 1);
        Assert.DoesNotContain("A-3@tarotpro", ics);
        Assert.Contains("UID:A-2@tarotpro", ics);
        Assert.Contains("DTSTART:20300115T140000", ics);
        // Neither time carries a Z or a zone, so in iCalendar they are floating local times,
        // matching the local hour checked here.
        Assert.Contains("DTEND:20300115T150000", ics);
    }

    [Fact]
    public void PrepSheetContentFillsHistoryOnlyForAMatchedCustomer()
    {
        var engine = new TarotEngine();
        var appointment = new AppointmentDto("A-1", "山田 花子", new DateTimeOffset(2030, 5, 1, 10, 0, 0, TimeSpan.FromHours(9)), 6000, "仕事", "予約", "転職");
        var session = new ReadingSessionDto("S-1", "C-1", "TAROT_THREE_PPF", "仕事運", new DateTimeOffset(2030, 4, 1, 12, 0, 0, TimeSpan.Zero));
        var snapshot = new ReadingSnapshot("R-1", DateTimeOffset.Now, "C-1", "山田 花子", "TAROT_THREE_PPF", "スリーカード", "仕事", "", 1, "DigitalShuffle", true, "sig",
            [new(2, "現在", "MAJ01", "魔術師", "逆位置"), new(1, "過去", "MAJ00", "愚者", "正位置")]);
        var note = new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 60, "  上司の話題は避ける  ", "N-1");
        var customer = new PrepSheetContentBuilder.CustomerLookup("C-1", "山田 花子", new DateOnly(1990, 12, 29));

        var matched = PrepSheetContentBuilder.Build(engine, appointment, customer, new DateOnly(2030, 5, 1), session, snapshot, note);
        // With no customer and the ambiguous flag, the same appointment must still give its own
        // name but no history or birth cards, and a reason instead.
        var unmatched = PrepSheetContentBuilder.Build(engine, appointment, null, new DateOnly(2030, 5, 1), session, snapshot, note, isAmbiguousMatch: true);

        Assert.Equal(("山田 花子", appointment.ScheduledAt, "転職"), (matched.CustomerName, matched.ScheduledAt, matched.Memo));
        // The date is the session's creation time converted to local time, so the expected string
        // is built with the same conversion instead of being written out.
        Assert.Equal($"{session.CreatedAt.ToLocalTime():yyyy/MM/dd} 仕事運", matched.LastReadingSummary);
        // The snapshot lists position 2 before position 1, yet the summary starts with 愚者, so the
        // builder must order the cards by that first number rather than keep list order.
        Assert.Equal("愚者（正位置）、魔術師（逆位置）", matched.LastReadingCardsSummary);
        // The note's surrounding spaces are expected to be trimmed.
        Assert.Equal("上司の話題は避ける", matched.LastCockpitNoteSummary);
        // The year follows the reference date passed to Build, not the customer's birth year.
        Assert.Equal(2030, matched.BirthCards?.Year);
        Assert.Null(matched.UnmatchedReason);

        Assert.Equal("山田 花子", unmatched.CustomerName);
        // Chaining with ?? makes this pass only when all three history summaries are null.
        Assert.Null(unmatched.LastReadingSummary ?? unmatched.LastReadingCardsSummary ?? unmatched.LastCockpitNoteSummary);
        Assert.Null(unmatched.BirthCards);
        Assert.NotNull(unmatched.UnmatchedReason);
    }
}
