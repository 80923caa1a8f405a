namespace TarotPro.Presentation.Navigation;

/// <summary>ナビバーの項目。<see cref="Navigation.AppScreen"/>とラベルと記号を1つのまとまりとして扱う。</summary>
public sealed record NavItem(AppScreen Screen, string Label, string Glyph);
