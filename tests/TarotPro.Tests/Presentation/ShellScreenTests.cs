/*
 * Child screens of the shell: the daily card, the live cockpit's notes and timer, the library
 * viewer's filters and the learning quiz.
 */
using TarotPro.Application.Operations;

namespace TarotPro.Tests.Presentation;

public class ShellScreenTests
{
    [Fact]
    public void DailyCardFollowsTheDateAndRepeatsForTheSameDate()
    {
        using var h = new ShellHarness();
        var daily = h.StartTrial().DailyCard;

        // The date is entered in both hyphen and slash form. Returning to the first date must give
        // the same card, so the card depends only on the date.
        daily.SelectedDateText = "2026-03-01";
        var first = daily.Today!;
        daily.SelectedDateText = "2026/03/02";
        daily.SelectedDateText = "2026-03-01";

        Assert.Equal(new DateOnly(2026, 3, 1), daily.Today!.Date);
        Assert.Equal(first.CardId, daily.Today.CardId);
        // Text in neither accepted form must leave a message in DateInputStatus.
        daily.SelectedDateText = "3月1日";
        Assert.NotEmpty(daily.DateInputStatus);
    }

    [Fact]
    public void CockpitNotesAreSavedEditedAndDeletedPerCustomerWithTheTimer()
    {
        using var h = new ShellHarness("メモ 太郎");
        var shell = h.StartTrial();
        var cockpit = shell.LiveCockpit;
        // The seeded customer is selected after the trial starts, so the notes below belong to
        // that customer's id.
        var customerId = shell.SelectedCustomer!.CustomerId;

        cockpit.StartTimerCommand.Execute(null);
        Assert.True(cockpit.IsTimerRunning);
        cockpit.NoteText = "緊張されていた";
        // Saving a note to history also stops the running timer.
        cockpit.SaveNoteToHistoryCommand.Execute(null);
        Assert.False(cockpit.IsTimerRunning);
        cockpit.SelectedNote = Assert.Single(cockpit.NoteHistory);
        cockpit.BeginEditSelectedNoteCommand.Execute(null);
        cockpit.NoteText = "落ち着かれた";
        cockpit.UpdateSelectedNoteCommand.Execute(null);
        // The store must hold exactly one note with the new text, so the update replaces the note
        // instead of adding a second one.
        Assert.Equal("落ち着かれた", Assert.Single(h.Get<ICockpitNoteStore>().Load(customerId)).Text);

        cockpit.SelectedNote = Assert.Single(cockpit.NoteHistory);
        cockpit.DeleteSelectedNoteCommand.Execute(null);
        Assert.Empty(h.Get<ICockpitNoteStore>().Load(customerId));
    }

    [Fact]
    public void LibraryViewerFiltersByCategoryReadingAndKeyword()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        // A seeded reading gives the related-only filter cards to match against.
        shell.RecomputeReadingWithSeed(20260614L);
        var library = shell.Library;

        // Selecting a category must show exactly that category's entry count, and every entry must
        // belong to it.
        library.SelectedCategory = library.Categories[1];
        Assert.Equal(library.Categories[1].Count, library.Entries.Count);
        Assert.All(library.Entries, e => Assert.Equal(library.Categories[1].Name, e.Category));

        library.SelectedCategory = library.Categories[0];
        library.RelatedOnly = true;
        Assert.Equal(library.RelatedCount, library.Entries.Count);
        // Requiring a related count between 1 and the total minus one proves the filter both keeps
        // some entries and drops others.
        Assert.InRange(library.RelatedCount, 1, library.TotalCount - 1);

        // A keyword that matches nothing empties the list.
        library.SearchText = "存在しない語xyz";
        Assert.Empty(library.Entries);
    }

    [Fact]
    public void LearningQuizRevealsTheAnswerAndANewQuizStartsOver()
    {
        using var h = new ShellHarness();
        var learning = h.StartTrial().Learning;
        var question = learning.Questions[0];

        // A wrong choice is picked on purpose, so the score counts one answer and no correct
        // answers.
        question.Choices.First(c => !c.IsCorrect).PickCommand.Execute(null);

        Assert.True(question.IsAnswered);
        Assert.False(question.IsCorrect);
        Assert.All(question.Choices, c => Assert.True(c.Revealed));
        Assert.StartsWith("5問中 1問回答・0問正解", learning.ScoreText);
        learning.NewQuizCommand.Execute(null);
        // A new quiz must start with no question answered.
        Assert.DoesNotContain(learning.Questions, q => q.IsAnswered);
    }
}
