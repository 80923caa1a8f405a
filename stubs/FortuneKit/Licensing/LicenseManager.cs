// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Licensing;

/// <summary>ライセンスの状態（認証済みか・区分・説明）。</summary>
public sealed record LicenseStatus(bool IsActivated, string Edition, string Detail);

/// <summary>この PC のライセンス認証と状態。</summary>
public interface ILicenseManager
{
    /// <summary>この PC のマシンハッシュ。</summary>
    string MachineHash { get; }

    /// <summary>保存済みの認証キーを検証して状態を返す。</summary>
    LicenseStatus GetStatus();

    /// <summary>認証キーを検証し、受理したら保存する。</summary>
    LicenseStatus Activate(string token);
}

/// <summary>
/// 埋め込まれた公開鍵で署名を検証し、PC 限定のキーならこの PC のハッシュを含むときだけ受理する。
/// 受理したキーは tokenPath に保存し、次回起動時にそこから状態を読み直す。
/// </summary>
public sealed class LicenseManager : ILicenseManager
{
    private const string Licensed = "Licensed";
    private const string Unlicensed = "Unlicensed";
    private readonly ILicenseService _service;
    private readonly string _publicKeyPem;
    private readonly string _tokenPath;

    public LicenseManager(ILicenseService service, string publicKeyPem, string tokenPath)
    {
        _service = service;
        _publicKeyPem = publicKeyPem;
        _tokenPath = tokenPath;
        MachineHash = MachineFingerprint.Hash(MachineFingerprint.CurrentMachineInfo);
    }

    public string MachineHash { get; }

    public LicenseStatus GetStatus()
    {
        if (!File.Exists(_tokenPath))
        {
            return new LicenseStatus(false, Unlicensed, "ライセンス未認証です。");
        }
        LicenseStatus status = Check(File.ReadAllText(_tokenPath));
        return status.IsActivated ? status : status with { Detail = "保存済みの認証キーが無効です: " + status.Detail };
    }

    public LicenseStatus Activate(string token)
    {
        LicenseStatus status = Check(token);
        if (status.IsActivated)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_tokenPath))!);
            File.WriteAllText(_tokenPath, token.Trim());
        }
        return status;
    }

    private LicenseStatus Check(string token)
    {
        LicenseTokenPayload? payload = string.IsNullOrWhiteSpace(token) ? null : _service.Verify(token, _publicKeyPem);
        if (payload is null)
        {
            return new LicenseStatus(false, Unlicensed, "認証キーの署名を確認できませんでした。");
        }
        IReadOnlyList<string> hashes = payload.MachineHashes ?? Array.Empty<string>();
        if (hashes.Count > 0 && !hashes.Contains(MachineHash, StringComparer.OrdinalIgnoreCase))
        {
            return new LicenseStatus(false, Unlicensed, "この認証キーは別の PC 用です。");
        }
        return new LicenseStatus(true, Licensed, $"ライセンス認証済み（{payload.LicenseKey}）。");
    }
}
