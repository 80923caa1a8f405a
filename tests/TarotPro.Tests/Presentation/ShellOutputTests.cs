/*
 * Output jobs of the shell in the trial: the PDF report and its preview, text, ICS and JSON
 * exports, appointments with revenue, the mail reading pack and the report studio layout.
 */
using TarotPro.Application.Operations;

namespace TarotPro.Tests.Presentation;

/// <summary>
/// Each test builds its own harness and trial shell, so exported files and stored data never leak
/// between tests.
/// </summary>
public class ShellOutputTests
{
    /// <summary>状態表示の最後の行（書き出したファイル）を確かめて消す。</summary>
    private static void AssertWrittenAndRemove(string? status)
    {
        // The path is taken from the text after the last newline. A null status becomes an empty
        // path, File.Exists returns false for it, and the assertion then fails with the status as
        // its message.
        var path = (status ?? "").Split('\n')[^1].Trim();
        Assert.True(File.Exists(path), status);
        File.Delete(path);
    }

    [Fact]
    public async Task PdfExportWritesIntoTheSavedFolderAndPreviewRendersPages()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        // A fixed seed makes the draw repeatable, so the exported report always has the same
        // content.
        shell.RecomputeReadingWithSeed(20260614L);

        await shell.ExportPdfReportCommand.ExecuteAsync(null);
        await shell.RefreshPreviewCommand.ExecuteAsync(null);

        // The harness set the last PDF folder to Root/pdf before the shell existed, so the written
        // path must begin there.
        Assert.StartsWith(Path.Combine(h.Root, "pdf"), shell.PdfStatusMessage!.Split('\n')[^1]);
        AssertWrittenAndRemove(shell.PdfStatusMessage);
        Assert.NotEmpty(shell.PreviewPages);
    }

    [Fact]
    public void TextIcsAndJsonExportsWriteFiles()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        // The appointment is booked two days ahead so that the ICS export has an entry to write.
        shell.NewAppointmentDate = DateTime.Now.AddDays(2).ToString("yyyy/MM/dd 10:00");
        shell.AddAppointmentCommand.Execute(null);

        // The format is passed as the command parameter, and the status line must end with the
        // matching extension.
        shell.ExportOfficeTextCommand.Execute("rtf");
        shell.ExportAppointmentsIcsCommand.Execute(null);
        shell.ExportReadingJsonCommand.Execute(null);

        Assert.EndsWith(".rtf", shell.OfficeTextExportStatus);
        AssertWrittenAndRemove(shell.OfficeTextExportStatus);
        AssertWrittenAndRemove(shell.IcsExportStatus);
        AssertWrittenAndRemove(shell.JsonExportStatus);
    }

    [Fact]
    public void AppointmentIsListedAndCountedInRevenue()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        shell.NewAppointmentName = "予約 花子";
        shell.NewAppointmentDate = DateTime.Now.AddDays(1).ToString("yyyy/MM/dd HH:mm");
        shell.NewAppointmentFee = "8000";

        shell.AddAppointmentCommand.Execute(null);

        Assert.Equal("予約 花子", Assert.Single(shell.Appointments).CustomerName);
        // Both counts are expected to be 1 because the only appointment is one day in the future.
        Assert.Contains("通算 1 件", shell.RevenueSummaryText);
        Assert.Contains("今後の予約 1 件", shell.RevenueSummaryText);
        // Twelve monthly rows are expected even with a single appointment.
        Assert.Equal(12, shell.MonthlyRevenue.Count);
    }

    [Fact]
    public void MailPackBuildsADraftAndItsPdf()
    {
        using var h = new ShellHarness();
        var pack = h.StartTrial().MailReadingPack;
        pack.TargetChars = 800;
        // Placing the output under Root means Dispose removes anything the assertion leaves
        // behind.
        pack.OutputDirectory = Path.Combine(h.Root, "mail");

        pack.BuildDraftCommand.Execute(null);
        Assert.StartsWith("【", pack.DraftText);
        pack.ExportPdfCommand.Execute(null);

        AssertWrittenAndRemove(pack.Status);
    }

    [Fact]
    public void ReportStudioSavesTheChapterOrder()
    {
        using var h = new ShellHarness();
        var studio = h.StartTrial().ReportStudio;
        var moved = studio.StandardChapters[2];

        studio.MoveChapterUpCommand.Execute(moved);
        studio.SaveCommand.Execute(null);

        // The order is read back from the store rather than from the view model, so the test
        // checks what SaveCommand actually persisted.
        Assert.Equal(moved.Key, h.Get<IReportLayoutStore>().Load().StandardChapters[0].Key);
    }
}
