// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using FortuneKit.Security;

namespace FortuneKit.Application.Operations;

/// <summary>バックアップの結果（書き出し先と案内文）。</summary>
public sealed record BackupResultDto(string OutputPath, string Message);

/// <summary>データベースの暗号化バックアップを保存先フォルダへ書き出す。</summary>
public sealed class CreateBackupUseCase(IApplicationBackupService backup)
{
    public BackupResultDto Execute(string destinationDirectory)
    {
        string path = backup.CreateBackup(destinationDirectory);
        return new BackupResultDto(path, $"バックアップを保存しました: {path}");
    }
}
