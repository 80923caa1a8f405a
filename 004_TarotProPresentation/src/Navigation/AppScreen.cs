namespace TarotPro.Presentation.Navigation;

/// <summary>表示中の画面。</summary>
public enum AppScreen
{
    /// <summary>ホーム。</summary>
    Home,
    /// <summary>今日の一枚。</summary>
    DailyCard,
    /// <summary>ドローと結果表示。</summary>
    Draw,
    /// <summary>カレンダー。</summary>
    Calendar,
    /// <summary>インサイト。</summary>
    Insight,
    /// <summary>エクスポート。</summary>
    Export,
    /// <summary>データ管理。</summary>
    Data,
    /// <summary>方式定義。</summary>
    ProcessMethod,
    /// <summary>学習室。</summary>
    Learning,
    /// <summary>レポート作成。</summary>
    ReportStudio,
    /// <summary>原本ライブラリ。</summary>
    LibraryViewer,
    /// <summary>ライブ鑑定の統合画面。</summary>
    LiveCockpit,
    /// <summary>メール送付用のリーディングパックをローカル作成。</summary>
    MailReadingPack
}
