/*
 * Builds a mail draft from a reading by splitting it into headed sections and choosing sections
 * whose combined length lands within 85–115% of a target character count. Each category lists
 * heading keywords in priority order: its own three come first, then a shared core list. Build
 * first selects without the longest section. Only if that run falls short of the lower bound does
 * it retry with the longest section forced in, keeping whichever run totals more. The chosen
 * sections keep their original reading order in the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TarotPro.Application.Readings;
using TarotPro.Text;

namespace TarotPro.Presentation.ViewModels;

public static class MailDraftBuilder
{
    /// <summary>
    /// Shared tail of every category's priority list; a keyword repeated here only meets sections
    /// already used, which are skipped.
    /// </summary>
    private static readonly string[] CoreFillerKeywords =
    {
        "鑑定の概要",
        "ポジション別の見立て",
        "カード同士の流れ",
        "カードの組み合わせ",
        "エレメンタル・ディグニティと占星対応",
        "クインテッセンス",
        "総合メッセージ",
        "アドバイス",
        "時期の目安"
    };

    public sealed record CategoryOption(
        string Id,
        string Label,
        string ReadingTheme,
        IReadOnlyList<string> PriorityKeywords);

    public sealed record MailDraftResult(
        string Text,
        int CharCount,
        int TargetChars,
        int LowerBound,
        int UpperBound,
        IReadOnlyList<string> UsedHeadings);

    /// <summary>
    /// The first entry is the fallback for unknown ids and unresolved themes.
    /// </summary>
    public static readonly IReadOnlyList<CategoryOption> Categories =
    [
        new CategoryOption("general", "総合", "総合", Prepend(new[] { "鑑定の概要", "総合メッセージ", "アドバイス" }, CoreFillerKeywords)),
        new CategoryOption("love", "恋愛", "恋愛", Prepend(new[] { "二人の関係について", "総合メッセージ", "アドバイス" }, CoreFillerKeywords)),
        new CategoryOption("work", "仕事", "仕事", Prepend(new[] { "アドバイス", "時期の目安", "総合メッセージ" }, CoreFillerKeywords)),
        new CategoryOption("money", "金運", "金運", Prepend(new[] { "カードの組み合わせ", "総合メッセージ", "アドバイス" }, CoreFillerKeywords)),
        new CategoryOption("health", "健康", "健康", Prepend(new[] { "総合メッセージ", "アドバイス", "ポジション別の見立て" }, CoreFillerKeywords)),
        new CategoryOption("social", "対人", "対人", Prepend(new[] { "二人の関係について", "総合メッセージ", "ポジション別の見立て" }, CoreFillerKeywords)),
    ];

    private static string[] Prepend(string[] head, string[] tail)
        => head.Concat(tail).ToArray();

    public static CategoryOption ResolveCategory(string categoryId)
        => Categories.FirstOrDefault(c => c.Id == categoryId) ?? Categories[0];

    public static CategoryOption ResolveCategoryFromLoose(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return Categories[0];
        }

        var t = text.Trim();
        // The id is matched case-insensitively before any theme resolution is tried.
        var hit = Categories.FirstOrDefault(c => c.Id.Equals(t, StringComparison.OrdinalIgnoreCase));
        if (hit is not null)
        {
            return hit;
        }

        var resolvedTheme = ReadingMaster.ResolveTheme(t);
        return Categories.FirstOrDefault(c => c.ReadingTheme == resolvedTheme) ?? Categories[0];
    }

    public static MailDraftResult Build(string readingText, string categoryId, int targetChars)
    {
        var category = ResolveCategory(categoryId);
        // Blank sections and any section whose heading contains the fixed phrase are dropped
        // before any length is counted.
        var sections = ReadingTextSections.Split(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .Where(s => !s.Heading.Contains("鑑定にあたって", StringComparison.Ordinal))
            .ToList();

        // Example: a target of 1000 gives a lower bound of 850 and an upper bound of 1150.
        var lower = (int)Math.Floor(targetChars * 0.85);
        var upper = (int)Math.Ceiling(targetChars * 1.15);

        if (sections.Count == 0)
        {
            return new MailDraftResult(string.Empty, 0, targetChars, lower, upper, Array.Empty<string>());
        }

        // Ties go to the lowest index, because OrderByDescending is a stable sort.
        var longestIndex = Enumerable.Range(0, sections.Count).OrderByDescending(i => SectionLength(sections[i])).First();

        var (firstTotal, firstUsed) = SelectByPriority(sections, category.PriorityKeywords, lower, upper, excludeIndex: longestIndex);
        HashSet<int> chosenIndexes;
        if (firstTotal >= lower)
        {
            chosenIndexes = firstUsed;
        }
        else
        {
            var (retryTotal, retryUsed) = SelectByPriority(sections, category.PriorityKeywords, lower, upper, mandatoryIndex: longestIndex);
            // The retry replaces the first run only when it is strictly longer; on an equal total,
            // the run without the longest section is kept.
            chosenIndexes = retryTotal > firstTotal ? retryUsed : firstUsed;
        }

        // Filtering by index keeps reading order, not priority order.
        var used = sections.Where((_, i) => chosenIndexes.Contains(i)).ToList();
        // The "\n\n" separators are not counted during selection, so CharCount exceeds the
        // selected total by 2 per extra section; for example, two 400-character sections give 802.
        var text = string.Join("\n\n", used.Select(s => s.Heading + "\n" + s.Body));

        return new MailDraftResult(
            Text: text,
            CharCount: text.Length,
            TargetChars: targetChars,
            LowerBound: lower,
            UpperBound: upper,
            UsedHeadings: used.Select(s => s.Heading).ToList());
    }

    /// <summary>
    /// Greedy selection that never removes a section once added. It walks the keywords in order and
    /// then falls back to plain reading order.
    /// </summary>
    private static (int Total, HashSet<int> UsedIndex) SelectByPriority(
        IReadOnlyList<(string Heading, string Body)> sections,
        IReadOnlyList<string> priorityKeywords,
        int lowerBound,
        int upperBound,
        int? excludeIndex = null,
        int? mandatoryIndex = null)
    {
        var usedIndex = new HashSet<int>();
        var total = 0;

        void TryAdd(int i)
        {
            if (usedIndex.Contains(i) || (excludeIndex.HasValue && i == excludeIndex.Value))
            {
                return;
            }

            var len = SectionLength(sections[i]);
            // When nothing has been added yet, any section is accepted. A single section longer
            // than upperBound (say 1500 against 1150) is therefore taken and ends selection above
            // the range.
            if (total > 0 && total + len > upperBound)
            {
                return;
            }

            usedIndex.Add(i);
            total += len;
        }

        if (mandatoryIndex.HasValue)
        {
            TryAdd(mandatoryIndex.Value);
        }

        // Lower bound is checked only between keywords, so every section matching the current
        // keyword is still tried.
        for (var k = 0; k < priorityKeywords.Count && total < lowerBound; k++)
        {
            for (var i = 0; i < sections.Count; i++)
            {
                if (usedIndex.Contains(i) || (excludeIndex.HasValue && i == excludeIndex.Value))
                {
                    continue;
                }

                if (sections[i].Heading.Contains(priorityKeywords[k], StringComparison.Ordinal))
                {
                    TryAdd(i);
                }
            }
        }

        // Fallback fills remaining space in reading order with sections of any heading.
        if (total < lowerBound)
        {
            for (var i = 0; i < sections.Count && total < lowerBound; i++)
            {
                TryAdd(i);
            }
        }

        return (total, usedIndex);
    }

    /// <summary>
    /// The +1 counts the newline that joins heading and body in the output.
    /// </summary>
    private static int SectionLength((string Heading, string Body) section)
        => section.Heading.Length + 1 + section.Body.Length;
}
