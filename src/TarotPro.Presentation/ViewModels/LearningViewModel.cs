/*
 * Learning corner: the fixed lesson steps and a five-question quiz from LearningContentBuilder.
 * Each question wraps its choices; picking one reveals them all and marks the question answered.
 * NewQuiz moves to the next variant, which reorders the choices, and resets the score.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace TarotPro.Presentation.ViewModels;

/// <summary>学習コーナー（学習ステップ＋学習クイズ）のViewModel。</summary>
public sealed partial class LearningViewModel : ObservableObject
{
    /// <summary>
    /// Quiz variant passed to BuildQuiz; it starts at 0 and only NewQuiz raises it.
    /// </summary>
    private int _variant;

    public LearningViewModel()
    {
        // Questions and ScoreText are filled in the constructor, so the view never sees an empty
        // quiz or a blank score.
        LoadQuiz();
    }

    public IReadOnlyList<LearningStep> Steps { get; } = LearningContentBuilder.BuildSteps();

    public ObservableCollection<LearningQuizQuestionVm> Questions { get; } = new();

    [ObservableProperty]
    private string _scoreText = "";

    /// <summary>別の並びで新しいクイズを出す。</summary>
    [RelayCommand]
    private void NewQuiz()
    {
        // The variant is raised before reloading, so each press asks for the next variant. The old
        // question objects and their answers are discarded.
        _variant++;
        LoadQuiz();
    }

    private void LoadQuiz()
    {
        Questions.Clear();
        foreach (var item in LearningContentBuilder.BuildQuiz(_variant))
        {
            // Each question gets UpdateScore as its callback, so answering any one refreshes the
            // shared score line.
            Questions.Add(new LearningQuizQuestionVm(item, UpdateScore));
        }
        // After a reload nothing is answered yet, so the score reads "N問中 0問回答・0問正解".
        UpdateScore();
    }

    private void UpdateScore()
    {
        int answered = Questions.Count(q => q.IsAnswered);
        int correct = Questions.Count(q => q.IsCorrect);
        ScoreText = $"{Questions.Count}問中 {answered}問回答・{correct}問正解";
    }
}

/// <summary>学習クイズの1問（選択肢を持ち、回答で正誤を表示する）。</summary>
public sealed partial class LearningQuizQuestionVm : ObservableObject
{
    private readonly Action _answered;

    public LearningQuizQuestionVm(QuizItem item, Action answered)
    {
        _answered = answered;
        No = item.No;
        Question = item.Question;
        AnswerText = item.AnswerText;
        Explanation = item.Explanation;
        // Each choice holds a reference back to its question, so picking a choice can call Answer
        // on it.
        Choices = item.Choices.Select(c => new LearningQuizChoiceVm(this, c)).ToList();
    }

    public string No { get; }
    public string Question { get; }
    public string AnswerText { get; }
    public string Explanation { get; }
    public IReadOnlyList<LearningQuizChoiceVm> Choices { get; }

    [ObservableProperty]
    private bool _isAnswered;

    [ObservableProperty]
    private bool _isCorrect;

    [ObservableProperty]
    private string _resultText = "";

    /// <summary>選んだ選択肢で回答する（1問につき1回）。</summary>
    public void Answer(LearningQuizChoiceVm picked)
    {
        // Only the first pick counts; later clicks leave the result and the score unchanged.
        if (IsAnswered)
        {
            return;
        }
        foreach (var choice in Choices)
        {
            // Every choice is revealed, and each is told whether it was the one picked.
            choice.Reveal(choice == picked);
        }
        IsCorrect = picked.IsCorrect;
        IsAnswered = true;
        ResultText = (IsCorrect ? "正解！ " : "不正解。正解は ") + AnswerText + "\n" + Explanation;
        // The callback runs last, after IsAnswered and IsCorrect are set, so the recount includes
        // this question.
        _answered();
    }
}
