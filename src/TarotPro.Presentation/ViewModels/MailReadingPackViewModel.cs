/*
 * Mail reading pack: a mail-length draft of the current reading, framed by the practitioner's
 * greeting, closing and disclaimer templates, and the same draft as a PDF. The draft rewrites the
 * reading text for the chosen category's theme with the same cards, then MailDraftBuilder picks
 * sections to fit the target length (200–6000 characters). Templates may use {customerName} and
 * {category}; they are loaded from the store once and saved on request.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using TarotPro.Application.Operations;
using TarotPro.Application.Readings;
using TarotPro.Core.Domain;
using TarotPro.Presentation.Navigation;

namespace TarotPro.Presentation.ViewModels;

/// <summary>メール鑑定パック（文字数指定の下書き＋定型文＋PDF）のViewModel。</summary>
public sealed partial class MailReadingPackViewModel : ObservableObject
{
    private const string PremiumOnlyMessage = "メール鑑定パックはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";

    private readonly ExecuteReadingUseCase _executeReading;
    private readonly IMailTemplateStore _templateStore;
    private readonly IMailReadingPdfExporter _pdfExporter;
    private readonly IPractitionerProfileStore _profileStore;
    /// <summary>
    /// The template set last loaded or saved; it stays null when loading failed.
    /// </summary>
    private MailTemplateSet? _templates;
    private TarotReading? _reading;

    public MailReadingPackViewModel(ExecuteReadingUseCase executeReading, IMailTemplateStore templateStore,
        IMailReadingPdfExporter pdfExporter, IPractitionerProfileStore profileStore)
    {
        _executeReading = executeReading;
        _templateStore = templateStore;
        _pdfExporter = pdfExporter;
        _profileStore = profileStore;
        _selectedCategory = Categories[0];
        // Fills the three editor fields from the store; a load failure leaves them empty and shows
        // the error in Status.
        LoadTemplates();
    }

    public IReadOnlyList<MailDraftBuilder.CategoryOption> Categories => MailDraftBuilder.Categories;

    public IReadOnlyList<int> TargetCharOptions { get; } = [800, 1600, 3000, 6000];

    [ObservableProperty] private MailDraftBuilder.CategoryOption _selectedCategory;
    [ObservableProperty] private int _targetChars = 1600;
    [ObservableProperty] private bool _hasReading;
    [ObservableProperty] private string _customerId = "";
    [ObservableProperty] private string _draftText = "";
    [ObservableProperty] private string _draftInfo = "";
    [ObservableProperty] private string _greeting = "";
    [ObservableProperty] private string _closing = "";
    [ObservableProperty] private string _disclaimer = "";
    [ObservableProperty] private string _status = "鑑定を実行してから「下書きを作成」を押してください。";
    [ObservableProperty] private string _outputDirectory =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TarotPro", "Exports");

    /// <summary>鑑定結果を受け取る。前の下書きは消す。</summary>
    public void SetReading(TarotReading? reading, string customerId)
    {
        // The old draft is cleared so that ExportPdf cannot send a draft written for a previous
        // reading.
        _reading = reading;
        CustomerId = customerId;
        HasReading = reading is not null;
        DraftText = "";
        DraftInfo = "";
    }

    /// <summary>選んだカテゴリと文字数で下書きを作る。</summary>
    [RelayCommand]
    private void BuildDraft()
    {
        // The edition check comes before the reading check, so a non-premium edition always gets
        // the premium message.
        if (!AppEdition.IsPremium)
        {
            Status = PremiumOnlyMessage;
            return;
        }
        if (_reading is null)
        {
            Status = "下書きは鑑定を実行してから作成できます。";
            return;
        }
        try
        {
            // Keeps the length within 200–6000, so for example 100 becomes 200 and 8000 becomes
            // 6000.
            int chars = Math.Clamp(TargetChars, 200, 6000);
            // Only the theme changes, to the category's theme; the name, question, reversal method
            // and cards stay as drawn. The returned reading is not stored, so _reading keeps its
            // own theme.
            var text = _executeReading.RegenerateText(_reading, _reading.Subject.DisplayName, _reading.Subject.Question,
                SelectedCategory.ReadingTheme, _reading.Reversal).ReadingText;
            var draft = MailDraftBuilder.Build(text, SelectedCategory.Id, chars);
            DraftText = draft.Text;
            DraftInfo = $"{draft.CharCount}字（目安 {draft.LowerBound}〜{draft.UpperBound}字・見出し {draft.UsedHeadings.Count}件）";
            Status = $"「{SelectedCategory.Label}」の下書きを作成しました。";
        }
        catch (Exception ex)
        {
            Status = "下書きの作成でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>定型文を保存する。</summary>
    [RelayCommand]
    private void SaveTemplates()
    {
        try
        {
            // All three parts are taken from the editor fields with their placeholders unfilled,
            // so the saved templates stay reusable for other customers.
            var templates = (_templates ?? _templateStore.Load()) with { Greeting = Greeting, Closing = Closing, Disclaimer = Disclaimer };
            _templateStore.Save(templates);
            _templates = templates;
            Status = "定型文を保存しました。";
        }
        catch (Exception ex)
        {
            Status = "定型文の保存に失敗しました: " + ex.Message;
        }
    }

    /// <summary>下書きと定型文を PDF に書き出す（下書きが無ければ先に作る）。</summary>
    [RelayCommand]
    private void ExportPdf()
    {
        // An empty draft is built first. If that build is refused or fails, DraftText stays empty
        // and BuildDraft's own Status message is what the user sees.
        if (string.IsNullOrWhiteSpace(DraftText))
        {
            BuildDraft();
        }
        if (_reading is null || string.IsNullOrWhiteSpace(DraftText))
        {
            return;
        }
        try
        {
            var name = _reading.Subject.DisplayName;
            // Placeholders are filled only in the copy sent to the PDF, never in the fields. For
            // example, "{customerName} 様" with the name "X" becomes "X 様".
            string Fill(string t) => (t ?? "").Replace("{customerName}", name).Replace("{category}", SelectedCategory.Label);
            // The target length is clamped the same way as in BuildDraft. The profile is loaded
            // again on each export.
            var result = _pdfExporter.Export(new MailReadingPdfRequest(
                name, SelectedCategory.Label, Math.Clamp(TargetChars, 200, 6000), DraftText,
                Fill(Greeting), Fill(Closing), Fill(Disclaimer), OutputDirectory, _profileStore.Load()));
            // An empty path means the exporter refused, for example for a blank folder, so only
            // its message is shown; otherwise the path is added on a new line.
            Status = string.IsNullOrEmpty(result.OutputPath) ? result.Message : result.Message + "\n" + result.OutputPath;
        }
        catch (Exception ex)
        {
            Status = "PDFの書き出しに失敗しました: " + ex.Message;
        }
    }

    private void LoadTemplates()
    {
        try
        {
            _templates = _templateStore.Load();
            Greeting = _templates.Greeting;
            Closing = _templates.Closing;
            Disclaimer = _templates.Disclaimer;
        }
        catch (Exception ex)
        {
            Status = "定型文を読み込めませんでした: " + ex.Message;
        }
    }
}
