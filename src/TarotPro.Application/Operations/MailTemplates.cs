/*
 * Mail-reading templates (greeting, closing, disclaimer) kept in one local JSON file. The texts may
 * hold {customerName} and {category}, which the caller fills in. Load puts the built-in text in
 * place of any part the file lacks, so a missing file gives the built-in set.
 */
using System.Text.Json;

namespace TarotPro.Application.Operations;

/// <summary>メール鑑定の定型文（冒頭の挨拶・結び・免責文）。</summary>
public sealed record MailTemplateSet(string Greeting, string Closing, string Disclaimer);

/// <summary>メールテンプレートのローカル JSON 保存。</summary>
public sealed class JsonMailTemplateStore : IMailTemplateStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private static readonly MailTemplateSet BuiltIn = new(
        Greeting: "{customerName} 様\n\nこのたびは「{category}」のタロット鑑定をご依頼いただき、誠にありがとうございます。カードが示したメッセージを、心を込めて読み解きました。",
        Closing: "最後までお読みいただき、ありがとうございました。{customerName} 様の毎日が穏やかで実りあるものとなりますよう、心よりお祈りしております。",
        Disclaimer: "本鑑定はタロットカードが示す傾向をお伝えするもので、未来を断定するものではありません。医療・法律・お金に関わる判断は、専門家にご相談ください。");

    private readonly string _path;

    public JsonMailTemplateStore(string path) => _path = path;

    /// <summary>
    /// A missing file, a read error or bad JSON give the built-in set; a part absent from the file
    /// (null) gets its built-in text, while a saved empty text stays empty.
    /// </summary>
    public MailTemplateSet Load()
    {
        MailTemplateSet? saved = null;
        try
        {
            if (File.Exists(_path)) saved = JsonSerializer.Deserialize<MailTemplateSet>(File.ReadAllText(_path), Options);
        }
        catch
        {
            saved = null;
        }

        return saved is null
            ? BuiltIn
            : new MailTemplateSet(
                saved.Greeting ?? BuiltIn.Greeting,
                saved.Closing ?? BuiltIn.Closing,
                saved.Disclaimer ?? BuiltIn.Disclaimer);
    }

    public void Save(MailTemplateSet templates)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(templates, Options));
    }
}
