/*
 * Wraps one QuizChoice for binding. It copies the choice's label, text and correctness, and it
 * keeps the owning question, which handles picks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace TarotPro.Presentation.ViewModels;

/// <summary>学習クイズの1択（表示用のObservableラッパ）。各選択肢のPickCommandで回答する。</summary>
public partial class LearningQuizChoiceVm : ObservableObject
{
    private readonly LearningQuizQuestionVm _question;

    public LearningQuizChoiceVm(LearningQuizQuestionVm question, QuizChoice choice)
    {
        _question = question;
        Label = choice.Label;
        Text = choice.Text;
        IsCorrect = choice.IsCorrect;
    }

    public string Label { get; }
    public string Text { get; }
    public bool IsCorrect { get; }

    [ObservableProperty] private bool _picked;
    [ObservableProperty] private bool _revealed;

    [RelayCommand]
    private void Pick() => _question.Answer(this);

    /// <summary>
    /// Internal, so only code in this assembly can mark a choice as picked and revealed.
    /// </summary>
    internal void Reveal(bool picked)
    {
        Picked = picked;
        Revealed = true;
    }
}
