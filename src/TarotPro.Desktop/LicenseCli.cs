/*
 * Seller-side commands that create an ECDSA P-256 key pair and sign license tokens with its
 * private key. GenerateKeys must run first, because its private PEM is the --key input for
 * IssueToken and GenerateBatch, and its public PEM is what the app embeds to verify tokens.
 * IssueToken decodes a customer's request code, which is Base64URL-encoded JSON, through
 * DecodeRequest, FromBase64Url and GetProp, and binds the token to one machine hash. GenerateBatch
 * signs numbered serials with no machine binding. All output goes through Log.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;

namespace TarotPro.Desktop;

/// <summary>
/// 販売者用ライセンス発行CLI（秘密鍵は販売者のPCのみに保管）。
/// </summary>
internal static class LicenseCli
{
    /// <summary>ECDSA P-256 鍵ペアを生成してファイルに書き出す。</summary>
    public static void GenerateKeys(string dir)
    {
        // GetFullPath resolves a relative dir against the current directory, and CreateDirectory
        // does nothing if the folder already exists.
        Directory.CreateDirectory(Path.GetFullPath(dir));
        using ECDsa ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        string privatePem = ecdsa.ExportPkcs8PrivateKeyPem();
        string publicPem = ecdsa.ExportSubjectPublicKeyInfoPem();
        string privatePath = Path.Combine(dir, "license-private-key.pem");
        string publicPath = Path.Combine(dir, "license-public-key.pem");
        // WriteAllText overwrites existing files, so running this again replaces the earlier key
        // pair in that folder.
        File.WriteAllText(privatePath, privatePem);
        File.WriteAllText(publicPath, publicPem);
        Log($"秘密鍵を書き出しました（販売者のみ保管・配布禁止）: {privatePath}");
        Log($"公開鍵を書き出しました（アプリへ埋め込む）: {publicPath}");
        Log(string.Empty);
        Log("=== 公開鍵PEM（TarotLicensing.PublicKeyPem へ貼り付け）===");
        Log(publicPem);
    }

    /// <summary>申請コードから認証キー（署名トークン）を発行する。</summary>
    public static void IssueToken(string? privateKeyPath, string? requestCode, string? reason, string? outPath)
    {
        // Bad input is only logged and the method returns without throwing, so the caller gets no
        // error signal.
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }
        if (string.IsNullOrWhiteSpace(requestCode))
        {
            Log("エラー: --request に顧客の申請コードを指定してください。");
            return;
        }
        using ECDsa ecdsa = ECDsa.Create();
        // Importing the PKCS#8 PEM that GenerateKeys wrote replaces the default key made by
        // ECDsa.Create().
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));
        (string licenseKey, string machineHash) = DecodeRequest(requestCode.Trim());
        // The one-element array binds the token to exactly this machine hash. The reason is passed
        // through and may be null.
        SignedLicenseToken token = new LicenseService().IssueToken(
            licenseKey,
            new[] { machineHash },
            ecdsa,
            reason);
        string compact = token.Compact;
        // Writing the file is optional, and the token is printed either way.
        if (!string.IsNullOrWhiteSpace(outPath))
        {
            File.WriteAllText(outPath, compact);
            Log($"認証キーを書き出しました: {outPath}");
        }
        Log("=== 認証キー（顧客へ返送）===");
        Log(compact);
        Log(string.Empty);
        Log($"対象マシンハッシュ: {machineHash} / ライセンスキー: {licenseKey} / 事由: {reason}");
    }

    /// <summary>
    /// 汎用ライセンスキーを一括発行する（PC非固定・完全オフライン認証）。
    /// マシンハッシュを指定せずに発行し、端末を区別しない汎用キーとする。
    /// 出力は TSV（1行=1キー。管理用シリアルとライセンスキー）で、
    /// Excel 等でそのまま開き管理できる。
    /// </summary>
    public static void GenerateBatch(string? privateKeyPath, int count, string? outPath, string prefix)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }
        // The pattern rejects zero, negative counts and anything above 100000.
        if (count is <= 0 or > 100000)
        {
            Log("エラー: --count は1〜100000で指定してください。");
            return;
        }
        using ECDsa ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));
        LicenseService svc = new();
        // The header row comes first, so the file holds count + 1 lines.
        var rows = new List<string> { "serial\tlicense_key" };
        for (int i = 1; i <= count; i++)
        {
            // D5 zero-pads the index, so prefix "TP" and i = 7 give "TP-00007". At i = 100000 the
            // index has six digits: "TP-100000".
            string serial = $"{prefix}-{i:D5}";
            // An empty machine-hash list leaves the token tied to no PC, and every batch token
            // carries the fixed reason "batch".
            SignedLicenseToken token = svc.IssueToken(
                serial,
                System.Array.Empty<string>(),
                ecdsa,
                "batch");
            rows.Add($"{serial}\t{token.Compact}");
        }
        // The default path carries a local timestamp to the second, so runs in different seconds
        // write separate files.
        string path = string.IsNullOrWhiteSpace(outPath)
            ? Path.Combine(Path.GetTempPath(), $"license-keys-{DateTime.Now:yyyyMMdd_HHmmss}.tsv")
            : outPath;
        // All rows are written at once after signing finishes, joined by newlines, with a trailing
        // newline.
        File.WriteAllText(path, string.Join(Environment.NewLine, rows) + Environment.NewLine);
        Log($"汎用ライセンスキーを {count} 個生成しました（PC非固定・完全オフラインで認証可）。");
        Log($"書き出し先（TSV: 1列目=管理用シリアル, 2列目=お客様へ渡すキー）: {path}");
        Log("購入ごとに 2列目のキーを1個ずつコピーしてお渡しください。");
    }

    /// <summary>
    /// Each field is tried in camelCase first and then PascalCase. A missing field yields an empty
    /// string instead of an exception.
    /// </summary>
    private static (string LicenseKey, string MachineHash) DecodeRequest(string requestCode)
    {
        using JsonDocument doc = JsonDocument.Parse(Encoding.UTF8.GetString(FromBase64Url(requestCode)));
        JsonElement root = doc.RootElement;
        string licenseKey = GetProp(root, "licenseKey", "LicenseKey");
        string machineHash = GetProp(root, "machineHash", "MachineHash");
        return (licenseKey, machineHash);
    }

    /// <summary>
    /// The first listed name whose value is a JSON string wins. Numbers, null or objects under that
    /// name are skipped.
    /// </summary>
    private static string GetProp(JsonElement root, params string[] names)
    {
        foreach (string name in names)
        {
            if (root.TryGetProperty(name, out JsonElement element) && element.ValueKind == JsonValueKind.String)
            {
                return element.GetString() ?? string.Empty;
            }
        }
        return string.Empty;
    }

    private static byte[] FromBase64Url(string value)
    {
        // Maps the URL-safe alphabet back to standard Base64.
        string normalized = value.Replace('-', '+').Replace('_', '/');
        // Pads to a multiple of four: a length of 10 gives (4 - 2) % 4 = 2 '=' characters, and a
        // length of 8 gives (4 - 0) % 4 = 0.
        normalized = normalized.PadRight(normalized.Length + ((4 - (normalized.Length % 4)) % 4), '=');
        return System.Convert.FromBase64String(normalized);
    }

    /// <summary>
    /// The log file in the temp folder is only appended to, so it keeps growing across runs.
    /// </summary>
    private static void Log(string message)
    {
        // Win32 exe（WinExe）として動くコンソール無しのため、コンソールと一時ファイルの両方へ出す。
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "tarot-license-cli.log"), message + Environment.NewLine);
        Console.WriteLine(message);
    }
}
