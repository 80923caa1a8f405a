/*
 * Describes spread layouts as records: each position carries a 1-based index, names, a meaning and
 * X/Y layout coordinates. ElementalDignityAnalyzer uses those coordinates to find each card's
 * nearest neighbours by distance. PositionAt looks a position up by index with First, so a missing
 * index throws InvalidOperationException and a duplicated index returns the first match in list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TarotPro.Core.Domain;

/// <summary>スプレッド上の1位置（配置番号と、その場所の意味）。</summary>
/// <param name="Index">配置番号（1始まり）。</param>
/// <param name="Name">日本語の名称。</param>
/// <param name="EnglishName">英語の名称。</param>
/// <param name="Meaning">この位置が象徴する意味（一行）。</param>
/// <param name="X">表示上の横位置（0〜1、左〜右）。</param>
/// <param name="Y">表示上の縦位置（0〜1、上〜下）。</param>
/// <param name="Rotation">表示上の回転角（度、時計回り）。十字ケルト型の「交差カード」用。</param>
public sealed record SpreadPosition(
    int Index,
    string Name,
    string EnglishName,
    string Meaning,
    double X,
    double Y,
    int Rotation = 0);

/// <summary>スプレッド1種の定義。</summary>
/// <param name="SpreadId">永続IDにも使う識別子。</param>
/// <param name="DisplayName">画面表示名。</param>
/// <param name="Category">カテゴリ表示用の日本語名。</param>
/// <param name="Description">説明文。</param>
/// <param name="AspectRatio">描画領域の縦横比（幅÷高さ）。</param>
/// <param name="Positions">位置定義。</param>
public sealed record SpreadDefinition(
    string SpreadId,
    string DisplayName,
    string Category,
    string Description,
    double AspectRatio,
    IReadOnlyList<SpreadPosition> Positions)
{
    /// <summary>
    /// Counts position entries, not distinct indexes.
    /// </summary>
    public int PositionCount => Positions.Count;

    /// <summary>指定の配置番号（1始まり）の位置を返す。無ければ例外。</summary>
    public SpreadPosition PositionAt(int index) =>
        Positions.First(p => p.Index == index);
}
