/*
 * Record holding soul, personality and year cards as number, name and id triples, plus a year.
 */
namespace TarotPro.Core.Domain;

public sealed record BirthCardSet(
    int SoulNumber, string SoulCardName, string SoulCardId,
    int PersonalityNumber, string PersonalityCardName, string PersonalityCardId,
    int YearNumber, string YearCardName, string YearCardId,
    int Year);
