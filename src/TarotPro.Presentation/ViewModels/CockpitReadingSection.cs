namespace TarotPro.Presentation.ViewModels;

/// <summary>鑑定書1行：見出し＋本文。</summary>
public sealed record CockpitReadingSection(string Heading, string Body);
