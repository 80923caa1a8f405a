// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Application.Operations;

/// <summary>鑑定師のブランド情報（屋号・鑑定師名・連絡先・アクセント色）。</summary>
public sealed record PractitionerProfile(
    string Brand,
    string PractitionerName,
    string Contact,
    string AccentColorHex);
