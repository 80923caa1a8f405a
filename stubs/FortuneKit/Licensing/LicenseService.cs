// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>認証キー（署名トークン）の中身。MachineHashes が空なら PC を限定しない。</summary>
public sealed record LicenseTokenPayload(
    string LicenseKey,
    IReadOnlyList<string> MachineHashes,
    string? Reason,
    DateTimeOffset IssuedAt);

/// <summary>発行済みの認証キー。Compact は「Base64URL(JSON) . Base64URL(ECDSA P-256 署名)」。</summary>
public sealed record SignedLicenseToken(LicenseTokenPayload Payload, string Compact);

/// <summary>認証キーの発行と署名検証。</summary>
public interface ILicenseService
{
    SignedLicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa key, string? reason);

    /// <summary>公開鍵 PEM で署名を検証し、正しければ中身を返す。形式不正・署名不一致は null。</summary>
    LicenseTokenPayload? Verify(string compact, string publicKeyPem);
}

/// <summary>ECDSA P-256（SHA-256）で認証キーを署名・検証する。</summary>
public sealed class LicenseService : ILicenseService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public SignedLicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa key, string? reason)
    {
        var payload = new LicenseTokenPayload(licenseKey, machineHashes.ToArray(), reason, DateTimeOffset.UtcNow);
        byte[] json = JsonSerializer.SerializeToUtf8Bytes(payload, JsonOptions);
        byte[] signature = key.SignData(json, HashAlgorithmName.SHA256);
        return new SignedLicenseToken(payload, Base64Url.EncodeToString(json) + "." + Base64Url.EncodeToString(signature));
    }

    public LicenseTokenPayload? Verify(string compact, string publicKeyPem)
    {
        string[] parts = compact.Trim().Split('.');
        if (parts.Length != 2)
        {
            return null;
        }
        try
        {
            byte[] json = Base64Url.DecodeFromChars(parts[0]);
            byte[] signature = Base64Url.DecodeFromChars(parts[1]);
            using ECDsa ecdsa = ECDsa.Create();
            ecdsa.ImportFromPem(publicKeyPem);
            if (ecdsa.KeySize != 256 || !ecdsa.VerifyData(json, signature, HashAlgorithmName.SHA256))
            {
                return null;
            }
            return JsonSerializer.Deserialize<LicenseTokenPayload>(json, JsonOptions);
        }
        catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException or ArgumentException)
        {
            return null;
        }
    }
}
