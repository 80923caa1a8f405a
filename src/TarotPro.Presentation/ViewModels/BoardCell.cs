namespace TarotPro.Presentation.ViewModels;

/// <summary>盤面に重ねる1枚。</summary>
public sealed record BoardCell(int Index, string PositionName, double X, double Y, int Rotation, string CardName, string Orientation, string ImageFile, bool IsReversed, string CardId);
