// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Security;

/// <summary>バックアップファイルの形式：先頭の形式名、鍵導出の文脈、ファイル名の接頭辞。</summary>
public sealed record BackupFormatOptions(string FormatId, string KeyContext, string FilePrefix);

/// <summary>データベースのバックアップと復元。</summary>
public interface IApplicationBackupService
{
    /// <summary>保存先フォルダへバックアップを書き出し、そのパスを返す。</summary>
    string CreateBackup(string destinationDirectory);

    /// <summary>バックアップファイルからデータベースを戻す。</summary>
    void Restore(string backupPath);
}

/// <summary>
/// データベースファイルを AES-GCM で暗号化して 1 ファイルに書き出す。
/// 形式: 形式名(UTF-8) | salt(16) | nonce(12) | tag(16) | 暗号文。鍵は KeyContext と salt から HKDF-SHA256 で導く。
/// </summary>
public sealed class EncryptedBackupService(string databasePath, BackupFormatOptions options) : IApplicationBackupService
{
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public string CreateBackup(string destinationDirectory)
    {
        if (!File.Exists(databasePath))
        {
            throw new FileNotFoundException("バックアップするデータベースがありません。", databasePath);
        }
        byte[] plain;
        using (var source = new FileStream(databasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var buffer = new MemoryStream())
        {
            source.CopyTo(buffer);
            plain = buffer.ToArray();
        }
        byte[] header = Encoding.UTF8.GetBytes(options.FormatId);
        byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
        byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
        byte[] tag = new byte[TagSize];
        byte[] cipher = new byte[plain.Length];
        using (var aes = new AesGcm(DeriveKey(salt), TagSize))
        {
            aes.Encrypt(nonce, plain, cipher, tag, header);
        }
        Directory.CreateDirectory(destinationDirectory);
        string path = Path.Combine(destinationDirectory, $"{options.FilePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.bak");
        using (var output = File.Create(path))
        {
            output.Write(header);
            output.Write(salt);
            output.Write(nonce);
            output.Write(tag);
            output.Write(cipher);
        }
        return path;
    }

    public void Restore(string backupPath)
    {
        byte[] data = File.ReadAllBytes(backupPath);
        byte[] header = Encoding.UTF8.GetBytes(options.FormatId);
        int offset = header.Length + SaltSize + NonceSize + TagSize;
        if (data.Length < offset || !data.AsSpan(0, header.Length).SequenceEqual(header))
        {
            throw new InvalidDataException("バックアップファイルの形式が違います。");
        }
        ReadOnlySpan<byte> salt = data.AsSpan(header.Length, SaltSize);
        ReadOnlySpan<byte> nonce = data.AsSpan(header.Length + SaltSize, NonceSize);
        ReadOnlySpan<byte> tag = data.AsSpan(header.Length + SaltSize + NonceSize, TagSize);
        byte[] plain = new byte[data.Length - offset];
        try
        {
            using var aes = new AesGcm(DeriveKey(salt), TagSize);
            aes.Decrypt(nonce, data.AsSpan(offset), tag, plain, header);
        }
        catch (AuthenticationTagMismatchException)
        {
            throw new InvalidDataException("バックアップファイルが壊れているか、別のアプリのものです。");
        }
        // 開いたままのプール接続が古いファイルを掴まないよう、書き戻す前に解放する。
        SqliteConnection.ClearAllPools();
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databasePath))!);
        File.WriteAllBytes(databasePath, plain);
    }

    private byte[] DeriveKey(ReadOnlySpan<byte> salt) =>
        HKDF.DeriveKey(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(options.KeyContext), 32,
            salt.ToArray(), Encoding.UTF8.GetBytes(options.FormatId));
}
