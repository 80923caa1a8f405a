/*
 * Display rows for the reference screens: master-list rows, glossary entries and the library
 * viewer's category list items.
 */
namespace TarotPro.Presentation.ViewModels;

/// <summary>マスター一覧の1行（区分・項目・意味・備考）。</summary>
public sealed record MasterRow(string Group, string Item, string Meaning, string Note);

/// <summary>用語辞典の1項目（見出し語・説明）。</summary>
public sealed record GlossaryEntry(string Label, string Value);

/// <summary>解説文庫のカテゴリ選択肢（キー・表示名・収録本数）。</summary>
public sealed record LibraryCategoryItem(string Name, string DisplayName, int Count);
