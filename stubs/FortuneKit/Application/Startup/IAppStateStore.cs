// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Application.Startup;

/// <summary>アプリの状態（初回診断の完了・PDF 保存先・保存先を毎回確認するか）。</summary>
public sealed record AppState(bool FirstRunCompleted = false, string? LastPdfFolder = null, bool AskPdfLocationEachTime = false);

/// <summary>アプリ状態の保存先。</summary>
public interface IAppStateStore
{
    AppState Load();
    void Save(AppState state);
    void SetLastPdfFolder(string folder);
}
