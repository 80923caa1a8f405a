// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書・テキスト出力の1行（区分・項目・値・補足）。</summary>
public sealed record ReadingLineDto(string Group, string Label, string Value, string? Note);
