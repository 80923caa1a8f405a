/*
 * The practitioner profile used when none has been saved: the PDF exporters, the SNS card accent
 * and the profile store all fall back to it.
 */
using FortuneKit.Application.Operations;

namespace TarotPro.Application.Operations;

/// <summary>Tarot Pro の既定ブランド情報。</summary>
public static class TarotBranding
{
    /// <summary>プロフィール未保存時の既定値（屋号・鑑定師名・連絡先・アクセント色）。</summary>
    public static PractitionerProfile DefaultProfile { get; } = new(
        Brand: "Tarot Pro",
        PractitionerName: "",
        Contact: "",
        AccentColorHex: "#3B2F63");
}
