/*
 * Central settings for where the app keeps its files and how storage, the local AI helper and
 * backups are configured. Every path sits under the per-user LocalApplicationData folder plus
 * AppDataFolderName. CreateDataOptions lets two environment variables override the database folder
 * and key, and otherwise uses a random key kept protected for the Windows user. The embedded
 * public key verifies tokens signed with the private key that LicenseCli.GenerateKeys produces.
 */
using System.IO;
using System.Security.Cryptography;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;

namespace TarotPro.Desktop;

/// <summary>Tarot Pro 用の格納場所・バックアップ形式設定。</summary>
internal static class TarotAppPlatform
{
    /// <summary>
    /// Every path below is built from this name, so changing it moves the whole data root.
    /// </summary>
    public const string AppDataFolderName = "TarotPro";
    /// <summary>本システムの署名検証用公開鍵。対応する秘密鍵は販売者のみが保持し、<see cref="LicenseCli.GenerateKeys"/>で鍵ペアを生成する。</summary>
    public const string LicensePublicKeyPem = """
        -----BEGIN PUBLIC KEY-----
        MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAER5zr19QGqXDBEVUP/4OVEbW+ZxyU
        +M2AUIsQFZCNcS69H2Sanjz8F5C3zHp2a2vWmXacvQXLLG8qSBE33hkMrw==
        -----END PUBLIC KEY-----
        """;

    /// <summary>
    /// Recomputed on each access, and it creates no directory.
    /// </summary>
    public static string LocalAppDataRoot => Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData), AppDataFolderName);

    public static string LicenseTokenPath => Path.Combine(LocalAppDataRoot, "license-premium.token");

    public static string AppStatePath => Path.Combine(LocalAppDataRoot, "app-state.json");

    public static string PractitionerProfilePath => Path.Combine(LocalAppDataRoot, "practitioner-profile.json");

    public static string ReportLayoutPath => Path.Combine(LocalAppDataRoot, "report-layout.json");

    public static string CockpitNoteStorePath => Path.Combine(LocalAppDataRoot, "cockpit-notes.json");

    public static string MailTemplateStorePath => Path.Combine(LocalAppDataRoot, "mail-templates.json");

    public static SqliteDataOptions CreateDataOptions()
    {
        // If TAROT_PRO_DATA_DIR is unset or whitespace, the default Data folder is used; otherwise
        // its trimmed value is used.
        string folder = Environment.GetEnvironmentVariable("TAROT_PRO_DATA_DIR");
        string dataRoot = string.IsNullOrWhiteSpace(folder)
            ? Path.Combine(LocalAppDataRoot, "Data")
            : folder.Trim();
        string databasePath = Path.Combine(dataRoot, "tarot-pro.db");
        // TAROT_PRO_DB_KEY follows the same rule: if it is unset or blank, the stored local key is
        // used.
        string key = Environment.GetEnvironmentVariable("TAROT_PRO_DB_KEY");
        string databaseKey = string.IsNullOrWhiteSpace(key)
            ? LoadOrCreateLocalKey(databasePath)
            : key.Trim();
        return new SqliteDataOptions(databasePath, databaseKey);
    }

    /// <summary>
    /// Reads the random 32-byte key kept in database-key.bin, protected for the current Windows user,
    /// and creates it for a new database. A database made before that file existed keeps the
    /// derived key, so it still opens.
    /// </summary>
    private static string LoadOrCreateLocalKey(string databasePath)
    {
        string keyPath = Path.Combine(LocalAppDataRoot, "database-key.bin");
        if (File.Exists(keyPath))
        {
            return Convert.ToHexString(ProtectedData.Unprotect(File.ReadAllBytes(keyPath), null, DataProtectionScope.CurrentUser));
        }

        if (File.Exists(databasePath))
        {
            return DeriveLocalDevelopmentKey();
        }

        byte[] secret = RandomNumberGenerator.GetBytes(32);
        Directory.CreateDirectory(LocalAppDataRoot);
        File.WriteAllBytes(keyPath, ProtectedData.Protect(secret, null, DataProtectionScope.CurrentUser));
        return Convert.ToHexString(secret);
    }

    /// <summary>
    /// Hashes "user|machine|TarotPro" with SHA-256 into 32 bytes, returned as 64 uppercase hex
    /// characters. The same user and machine always give the same key, and a different user name or
    /// machine name gives a different one.
    /// </summary>
    private static string DeriveLocalDevelopmentKey()
    {
        string material = Environment.UserName + "|" + Environment.MachineName + "|TarotPro";
        byte[] digest = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(material));
        return Convert.ToHexString(digest);
    }

    /// <summary>
    /// Names the environment variables that disable the helper or override its model. The other
    /// values are passed through as given.
    /// </summary>
    public static LocalAiOptions LocalAi { get; } = new(
        AppDataFolderName,
        "TAROT_PRO_DISABLE_LLM",
        "TAROT_PRO_LLM_MODEL",
        "qwen2.5-1.5b-instruct-q4_k_m.gguf",
        "https://huggingface.co/Qwen/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/qwen2.5-1.5b-instruct-q4_k_m.gguf",
        "6a1a2eb6d15622bf3c96857206351ba97e1af16c30d7a74ee38970e434e9407e",
        1117320736L);

    /// <summary>軽量AIによる文章整形の命令。事実・カード解釈を変えず自然な敬体に整えさせる。</summary>
    public const string PolisherSystemPrompt =
        "あなたはタロット占いの鑑定文を整える日本語の編集者です。"
        + "渡された鑑定文を、意味・事実・占いの判断を一切変えずに、"
        + "より自然で読みやすい敬体の日本語へ整えてください。"
        + "カード名（愚者・魔術師・ワンドのエース等）、正位置・逆位置、"
        + "スプレッド名、各ポジション名などの占い用語は意味を解釈し直さず、"
        + "そのままの表記で残すこと。引いたカードと向きを勝手に変えないこと。"
        + "新しい主張・断定・運勢の予言・誇張は決して追加しないこと。"
        + "同じ内容を繰り返さないこと。セクション見出し【...】と文章の構成はそのまま保つこと。"
        + "出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。";

    /// <summary>鑑定文に添える注意書き。</summary>
    public const string OfflinePolisherTrailer = "本鑑定はタロット上の傾向整理としてお読みください。";

    public static BackupFormatOptions BackupFormat { get; } = new(
        "TAROT_BACKUP_V1",
        "TarotProBackup",
        "tarot-pro");

    /// <summary>軽量AIが利用できないときに表示する案内文。</summary>
    public const string ChatUnavailableGuidance =
        "このPCでは軽量AIが利用できないため、AIによる回答はできません。"
        + "操作方法は「お読みください」ガイド、占いの用語は「スプレッド設定」→「用語辞典」をご覧ください。";
}
