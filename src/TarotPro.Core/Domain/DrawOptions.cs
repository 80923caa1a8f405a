using System;

namespace TarotPro.Core.Domain;

/// <summary>
/// 自動抽出のオプション。モード（シャッフル方式）とリバース可否（確率）を持ちます。
/// 0% はリバースなしの自動抽出、1〜100% は確率どおりリバース。
/// </summary>
/// <param name="Mode">シャッフル方式。現状は DigitalShuffle のみ。</param>
/// <param name="AllowReversed">リバースを許可するか（false で全カードを正位置）。</param>
/// <param name="ReversedPercent">リバース確率（0〜100、%）。AllowReversed が false の場合は無視。</param>
public sealed record DrawOptions(
    DrawMode Mode = DrawMode.DigitalShuffle,
    bool AllowReversed = true,
    int ReversedPercent = 50)
{
    /// <summary>
    /// 有効リバース確率。
    /// リバース不可なら 0、範囲外の指定は 0〜100 にクランプします。
    /// </summary>
    public int EffectiveReversedPercent =>
        !AllowReversed ? 0 : Math.Clamp(ReversedPercent, 0, 100);
}
