/*
 * Enums for card identity, orientation and draw settings; Suit, CourtRank and TarotElement default
 * to None, and Orientation defaults to Upright.
 */
namespace TarotPro.Core.Domain;

public enum Arcana { Major, Minor }
public enum Suit { None, Wands, Cups, Swords, Pentacles }
public enum CourtRank { None, Page, Knight, Queen, King }
public enum TarotElement { None, Fire, Water, Air, Earth }
public enum Orientation { Upright, Reversed }
public enum ReversalMethod { Traditional, Weakened, Blocked, Internalized, Opposite, Excessive }
public enum DrawMode { DigitalShuffle, Manual }
