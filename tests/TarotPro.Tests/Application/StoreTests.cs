/*
 * Exercises three JSON-file stores (cockpit notes per customer, mail templates, report layout),
 * each against a file in a fresh folder from TempFolder that xUnit deletes after each test through
 * Dispose. The tests reopen the file with a new store instance so the assertions read back what
 * reached disk, not state held by the first instance. They also check that a notes file that fails
 * to parse survives a failed append, and that missing template parts fall back to the defaults.
 */
using TarotPro.Application.Operations;

namespace TarotPro.Tests.Application;

public sealed class StoreTests : TempFolder
{
    [Fact]
    public void CockpitNotesAreAppendedUpdatedAndDeletedPerCustomer()
    {
        var path = Path.Combine(Dir, "cockpit-notes.json");
        var store = new JsonCockpitNoteStore(path);
        // first is kept so Update can be given a copy with only Text changed; C-1 is then expected
        // to hold one rewritten entry, not an extra one.
        var first = new CockpitNoteEntry(DateTimeOffset.Now, "恋愛", 30, "初回メモ", "N-1");
        store.Append("C-1", first);
        store.Append("C-1", new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 40, "二件目", "N-2"));
        // A second customer shows that updates and deletes on C-1 leave other customers' notes
        // alone.
        store.Append("C-2", new CockpitNoteEntry(DateTimeOffset.Now, "総合", 50, "別の方", "N-3"));

        store.Update("C-1", first with { Text = "書き直し" });
        store.Delete("C-1", "N-2");

        var reloaded = new JsonCockpitNoteStore(path);
        Assert.Equal("書き直し", Assert.Single(reloaded.Load("C-1")).Text);
        Assert.Equal("N-3", Assert.Single(reloaded.Load("C-2")).EntryId);
        reloaded.DeleteAll("C-2");
        // The original store is expected to see the DeleteAll made through reloaded, which holds
        // only if Load reads the file anew.
        Assert.Empty(store.Load("C-2"));
        Assert.Single(store.Load("C-1"));
    }

    [Fact]
    public void ANoteIsNotSavedOverADamagedNotesFile()
    {
        var path = Path.Combine(Dir, "cockpit-notes.json");
        // An array that is opened but never closed, so the file cannot be parsed.
        File.WriteAllText(path, "{\"C-1\":[");

        Assert.ThrowsAny<Exception>(() => new JsonCockpitNoteStore(path).Append("C-2", new CockpitNoteEntry(DateTimeOffset.Now, "総合", 50, "別の方", "N-3")));
        // The damaged file must stay byte for byte as it was; writing over it would lose the C-1
        // notes it still holds.
        Assert.Equal("{\"C-1\":[", File.ReadAllText(path));
    }

    [Fact]
    public void MailTemplatesFillMissingPartsWithTheirDefaults()
    {
        var path = Path.Combine(Dir, "mail-templates.json");
        // No file exists yet, so this captures the built-in defaults that the partial file is
        // compared against.
        var defaults = new JsonMailTemplateStore(path).Load();
        File.WriteAllText(path, """{ "greeting": "{customerName} 様へ" }""");

        var loaded = new JsonMailTemplateStore(path).Load();

        Assert.All(new[] { defaults.Greeting, defaults.Closing, defaults.Disclaimer }, t => Assert.False(string.IsNullOrWhiteSpace(t)));
        Assert.Equal(new MailTemplateSet("{customerName} 様へ", defaults.Closing, defaults.Disclaimer), loaded);
    }

    [Fact]
    public void ReportLayoutIsNullUntilSavedThenReadBack()
    {
        var path = Path.Combine(Dir, "report-layout.json");
        Assert.Null(new JsonReportLayoutStore(path).Load());
        // Reversed order and "techniques" switched off, so the round trip must keep both order and
        // flags rather than rebuild them from the catalog.
        var standard = ReportLayoutCatalog.StandardChapters.Reverse().Select(c => new ReportChapterSetting(c.Key, c.Key != "techniques")).ToList();
        var complete = ReportLayoutCatalog.CompleteChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList();

        new JsonReportLayoutStore(path).Save(new ReportLayoutSettings(standard, complete, "ひとこと", "本文"));
        var loaded = new JsonReportLayoutStore(path).Load()!;

        Assert.Equal(standard, loaded.StandardChapters);
        Assert.Equal(complete, loaded.CompleteChapters);
        Assert.Equal(("ひとこと", "本文"), (loaded.CustomChapterTitle, loaded.CustomChapterBody));
    }
}
