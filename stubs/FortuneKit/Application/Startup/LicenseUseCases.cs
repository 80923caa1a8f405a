// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Buffers.Text;
using System.Text.Json;
using FortuneKit.Licensing;

namespace FortuneKit.Application.Startup;

/// <summary>手動認証の申請コード（販売者へ送る Base64URL JSON）。</summary>
public sealed record ManualActivationRequest(string LicenseKey, string MachineHash, string RequestCode);

/// <summary>ライセンスキーとこの PC のマシンハッシュから申請コードを作る。</summary>
public sealed class CreateManualActivationRequestUseCase
{
    /// <param name="machineInfo">PC の識別情報。通常は <see cref="MachineFingerprint.CurrentMachineInfo"/>。</param>
    public ManualActivationRequest Execute(string licenseKey, string machineInfo)
    {
        string machineHash = MachineFingerprint.Hash(machineInfo);
        byte[] json = JsonSerializer.SerializeToUtf8Bytes(new { licenseKey, machineHash });
        return new ManualActivationRequest(licenseKey, machineHash, Base64Url.EncodeToString(json));
    }
}

/// <summary>認証キーを検証して保存する。</summary>
public sealed class ActivateLicenseUseCase(ILicenseManager licenseManager)
{
    public LicenseStatus Execute(string token) => licenseManager.Activate(token);
}

/// <summary>現在のライセンス状態を返す。</summary>
public sealed class GetLicenseStatusUseCase(ILicenseManager licenseManager)
{
    public LicenseStatus Execute() => licenseManager.GetStatus();
}
