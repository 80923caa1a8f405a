/*
 * Loads the shipped deck from resources/tarot-deck.csv under the program folder. Lines starting
 * with '#' carry the deck's MasterVersion and BackImageFile as "#Name=value"; the first other line
 * is the header, and each further line is one card in deck order (the order a seed replays).
 * Keywords are separated by '|'.
 */
using System.Globalization;
using TarotPro.Core.Domain;

namespace TarotPro.Core.Services;

/// <summary>同梱のデッキ CSV（resources/tarot-deck.csv）を読むデッキ提供元。</summary>
public sealed class CsvDeckProvider : IDeckProvider
{
    private readonly string _path = Path.Combine(AppContext.BaseDirectory, "resources", "tarot-deck.csv");

    public TarotDeck Load()
    {
        string masterVersion = "";
        string backImage = "";
        var cards = new List<TarotCard>();
        bool header = true;
        foreach (var line in File.ReadLines(_path))
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            if (line.StartsWith('#'))
            {
                var pair = line[1..].Split('=', 2, StringSplitOptions.TrimEntries);
                if (pair[0] == "MasterVersion") masterVersion = pair[1];
                if (pair[0] == "BackImageFile") backImage = pair[1];
                continue;
            }
            if (header)
            {
                header = false;
                continue;
            }
            var f = line.Split(',');
            cards.Add(new TarotCard(
                CardId: f[0], CardKey: f[1], JapaneseName: f[2], EnglishName: f[3],
                Arcana: Enum.Parse<Arcana>(f[4]), Suit: Enum.Parse<Suit>(f[5]),
                Number: int.Parse(f[6], CultureInfo.InvariantCulture), Court: Enum.Parse<CourtRank>(f[7]),
                Element: f[8], Keywords: f[9].Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                UprightMeaning: f[10], ReversedMeaning: f[11], ImageFile: f[12]));
        }
        return new TarotDeck(cards, masterVersion, backImage);
    }
}
