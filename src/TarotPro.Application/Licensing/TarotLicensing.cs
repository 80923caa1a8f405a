namespace TarotPro.Application.Licensing;

/// <summary>鑑定師ライセンスの署名検証に使う鍵。</summary>
/// <remarks>
/// <para>公開鍵はこのファイルにリテラルとして直接含める。秘密鍵はリポジトリに含めない。</para>
/// <para>鍵を新規で再作成した場合はこの文字列もローテーションする必要がある。
/// 既存の鑑定者ライセンスは旧鍵で署名済みのため、検証に失敗し再発行が必要になる。</para>
/// </remarks>
public static class TarotLicensing
{
    /// <summary>本番用 TarotPro ECDSA P-256 の <em>公開</em> 鍵（検証用）。</summary>
    public const string PublicKeyPem = "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEdzTNHd6QFeQh3JK0DdLuGAFF21/c\n" +
        "Cy24UiQ/NaJGypHNUSGj/xuXG64zoKfES5T7ju/jrGzVvc4PA4/O9jRBJw==\n" +
        "-----END PUBLIC KEY-----";
}
