/*
 * Design-theme lookup for the prep sheet. The report themes, premium ones included, are all known
 * to ReportDesignThemes, so this hands the id on to it.
 */
using FortuneKit.Pdf;

namespace TarotPro.Pdf;

/// <summary>既定テーマとプレミアム限定テーマ（TarotPremiumDesignThemeCatalog の識別子）の解決。</summary>
public static class TarotPremiumDesignThemes
{
    public static ReportDesignTheme Resolve(string? id) => ReportDesignThemes.Resolve(id);
}
