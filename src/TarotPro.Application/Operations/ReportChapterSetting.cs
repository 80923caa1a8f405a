namespace TarotPro.Application.Operations;

/// <summary>
/// 出力テンプレートの章の表示可否。
/// </summary>
public sealed record ReportChapterSetting(string Key, bool Enabled);
