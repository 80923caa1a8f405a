// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using FortuneKit.Security;

namespace FortuneKit.Application.Operations;

/// <summary>バックアップファイルからデータベースを復元する。</summary>
public sealed class RestoreBackupUseCase(IApplicationBackupService backup)
{
    public BackupResultDto Execute(string backupPath)
    {
        backup.Restore(backupPath);
        return new BackupResultDto(backupPath, $"バックアップから復元しました: {backupPath}");
    }
}
