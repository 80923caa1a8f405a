/*
 * Holds the deck's card list together with a version string and a back-image file name, and
 * indexes the cards by ID using ordinal comparison, so lookups are case-sensitive. ById throws
 * when an ID is missing, while FindById returns null instead. Major and Minor filter the list
 * again each time they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TarotPro.Core.Domain;

/// <summary>
/// タロットデッキ。カードIDでカードを引ける。
/// </summary>
public sealed class TarotDeck
{
    private readonly Dictionary<string, TarotCard> _byId;

    public TarotDeck(
        IReadOnlyList<TarotCard> cards,
        string masterVersion,
        string backImageFile)
    {
        Cards = cards;
        MasterVersion = masterVersion;
        BackImageFile = backImageFile;
        // ToDictionary throws if two cards share a CardId, so a deck with duplicate IDs fails here
        // at construction rather than at lookup time.
        _byId = cards.ToDictionary(c => c.CardId, StringComparer.Ordinal);
    }

    public IReadOnlyList<TarotCard> Cards { get; }

    public string MasterVersion { get; }

    public string BackImageFile { get; }

    public int Count => Cards.Count;

    /// <summary>IDで引く。未知のIDはアプリの責務崩壊とみなし明示的に落とす。</summary>
    public TarotCard ById(string cardId)
    {
        if (!_byId.TryGetValue(cardId, out TarotCard? card))
        {
            throw new InvalidOperationException($"カードIDが見つかりません: '{cardId}'。");
        }

        return card;
    }

    public TarotCard? FindById(string cardId) => _byId.GetValueOrDefault(cardId);

    public IEnumerable<TarotCard> Major => Cards.Where(c => c.IsMajor);

    public IEnumerable<TarotCard> Minor => Cards.Where(c => !c.IsMajor);
}
