namespace TarotPro.Application.Operations;

/// <summary>
/// メールテンプレートを永続化する抽象。
/// UI（src/App, ShellWindow）から直接 JSON ファイルを読み書きせず、Application 層契約経由で扱う。
/// 保存先の JSON ファイルは呼び出し側（アプリのデータフォルダ）が指定する。
/// </summary>
public interface IMailTemplateStore
{
    /// <summary>保存済みテンプレートを読み込む。未保存領域が欠けていればビルトイン既定値で補う。</summary>
    MailTemplateSet Load();

    /// <summary>テンプレートをまるごと保存する。</summary>
    void Save(MailTemplateSet templates);
}
