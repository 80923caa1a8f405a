using FortuneKit.Licensing;

namespace TarotPro.Presentation.Navigation;

/// <summary>このビルドのエディション。</summary>
public static class AppEdition
{
    /// <summary>Pro製品か。</summary>
    public static bool IsPro => Kind == FortuneEditionKind.Pro;
    /// <summary>Standard製品か。</summary>
    public static bool IsStandard => Kind == FortuneEditionKind.Standard;
    /// <summary>Learning製品か。</summary>
    public static bool IsLearning => Kind == FortuneEditionKind.Learning;
    /// <summary>Trial製品か。</summary>
    public static bool IsTrial => Kind == FortuneEditionKind.Trial;
    /// <summary>Premium製品か。</summary>
    public static bool IsPremium => Kind == FortuneEditionKind.Premium;
    /// <summary>Pro系（Pro/Premium）の共通判定。</summary>
    public static bool IsProLevel => IsPro || IsPremium;
    /// <summary>このビルドのエディション種別。</summary>
    public static FortuneEditionKind Kind { get; } = FortuneEditionKind.Premium;
}
