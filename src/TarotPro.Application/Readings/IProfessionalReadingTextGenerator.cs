/*
 * Single-method contract that produces report text from a TarotReading and a theme string.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Application.Readings;

/// <summary>テーマ付きプロ鑑定レポート生成。</summary>
/// <remarks>
/// Application から直接鑑定ロジックを呼ばないための抽象。
/// 実装は UI / Infrastructure 側に置く。
/// </remarks>
public interface IProfessionalReadingTextGenerator
{
    string Generate(TarotReading reading, string theme);
}
