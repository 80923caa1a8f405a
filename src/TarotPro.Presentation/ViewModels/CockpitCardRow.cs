namespace TarotPro.Presentation.ViewModels;

/// <summary>
/// Represents a single card row in the active reading cockpit.
/// </summary>
/// <param name="Index">The card position index.</param>
/// <param name="PositionName">The spread position label.</param>
/// <param name="CardName">The card name revealed at this position.</param>
/// <param name="OrientationLabel">The orientation label of the card.</param>
public sealed record CockpitCardRow(int Index, string PositionName, string CardName, string OrientationLabel);
