/*
 * Holds one tarot card's fixed data as an immutable record and derives classification flags and
 * the orientation-dependent meaning from those fields.
 */
using System.Collections.Generic;
namespace TarotPro.Core.Domain
{
    public sealed record TarotCard(
        string CardId, string CardKey, string JapaneseName,
        string EnglishName, Arcana Arcana, Suit Suit, int Number,
        CourtRank Court, string Element,
        IReadOnlyList<string> Keywords,
        string UprightMeaning, string ReversedMeaning,
        string ImageFile)
    {
        public bool IsMajor => Arcana == Arcana.Major;
        public bool IsCourt => Court != CourtRank.None;
        public bool IsAce => Arcana == Arcana.Minor && Number == 1;
        /// <summary>
        /// Any orientation other than 正位置 returns the reversed meaning.
        /// </summary>
        public string Meaning(Orientation orientation) =>
            orientation == Orientation.Upright ? UprightMeaning : ReversedMeaning;
        public string DisplayName => JapaneseName;
    }
}
