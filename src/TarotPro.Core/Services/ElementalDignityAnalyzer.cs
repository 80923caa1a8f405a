/*
 * Rates each card of a reading by how its element relates to the two cards nearest it on the
 * layout, where nearness is the straight-line distance between position coordinates. The relation
 * weights from TarotCorrespondences.Relate are summed, and the sign of that sum picks the
 * strengthened, weakened or neutral label, giving one result per card in index order.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Core.Services;

/// <summary>
/// 四大元素の尊厳（Elemental Dignity）分析。
/// 各カードを所属元素で分類し、隣接位置のカードとの元素相性で
/// 各カードが「強化されているか／弱められているか」を判定します。
/// </summary>
public static class ElementalDignityAnalyzer
{
    public static IReadOnlyList<DignityResult> Analyze(TarotReading reading)
    {
        // Sorting by index fixes the output order, and because OrderBy is stable, neighbours at
        // equal distance are also taken in index order.
        var ordered = reading.Cards.OrderBy(c => c.Position.Index).ToList();
        var results = new List<DignityResult>();

        foreach (var card in ordered)
        {
            var element = TarotCorrespondences.ElementOf(card.Card);

            // 隣接位置（距離が近い順に最大2枚）
            var neighbors = ordered
                .Where(o => o.Position.Index != card.Position.Index)
                .OrderBy(o => Distance(card.Position, o.Position))
                .Take(2)
                .ToList();

            var sum = 0;
            var rels = new List<string>();
            foreach (var neighbor in neighbors)
            {
                var neighborElement = TarotCorrespondences.ElementOf(neighbor.Card);
                var (rel, weight) = TarotCorrespondences.Relate(element, neighborElement);
                sum += weight;
                rels.Add($"{neighbor.Card.JapaneseName}（{TarotCorrespondences.Label(neighborElement)}・{rel}）");
            }

            string label, desc;
            if (sum > 0) { label = "強化"; }
            else if (sum < 0) { label = "弱化"; }
            else { label = "中立"; }

            // This happens when the reading has one card, or when every other card shares its
            // index. The label is still neutral because the sum stays 0.
            if (neighbors.Count == 0)
            {
                desc = "隣接カードがないため判定なし";
            }
            else
            {
                desc = "隣接：" + string.Join("、", rels) + " → " + label;
            }

            results.Add(new DignityResult(
                card.Position.Index, card.Position.Name,
                card.Card.JapaneseName, element, sum, label, desc));
        }

        return results;
    }

    private static double Distance(SpreadPosition a, SpreadPosition b)
    {
        var dx = a.X - b.X;
        var dy = a.Y - b.Y;
        return Math.Sqrt((dx * dx) + (dy * dy));
    }
}
