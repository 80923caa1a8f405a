/*
 * Cuts a generated reading into sections at the lines that are a 【…】 heading, as
 * ProfessionalReadingTextGenerator writes them. Each section is the heading line and the trimmed
 * text below it up to the next heading; text before the first heading comes with an empty heading.
 */
namespace TarotPro.Text;

/// <summary>鑑定文を【…】見出しごとの（見出し, 本文）に切り分ける。</summary>
public static class ReadingTextSections
{
    /// <summary>見出し行（【】を含む）と、その下の本文を、文中の順に返す。</summary>
    public static IEnumerable<(string Heading, string Body)> Split(string text)
    {
        var heading = "";
        var body = new List<string>();
        foreach (var raw in (text ?? "").Split('\n'))
        {
            var line = raw.TrimEnd();
            if (line.StartsWith('【') && line.EndsWith('】'))
            {
                if (heading.Length > 0 || body.Any(l => l.Length > 0))
                    yield return (heading, string.Join("\n", body).Trim());
                heading = line;
                body.Clear();
            }
            else
            {
                body.Add(line);
            }
        }
        if (heading.Length > 0 || body.Any(l => l.Length > 0))
            yield return (heading, string.Join("\n", body).Trim());
    }
}
