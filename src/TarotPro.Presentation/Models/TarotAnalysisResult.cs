namespace TarotPro.Presentation.Models;

/// <summary>
/// 星守カード解析画面に表示するカードの性質行。
/// </summary>
public sealed record BirthCardRow(string Kind, string CardName, string Detail);

/// <summary>
/// 星守カード解析画面に表示する位置ごとの品位行。
/// </summary>
public sealed record DignityRow(
    int PositionIndex,
    string PositionName,
    string CardName,
    string Element,
    string Dignity,
    string Detail);
