/*
 * Holds the display data for the app. One class holds a spread position that can be edited in
 * place, with its fields turned into change-notifying properties by the toolkit's source
 * generator. Positional records hold the client, spread and card rows, so changing a row means
 * building a new instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TarotPro.Presentation.Models;

/// <summary>
/// スプレッドビューワ/エディタで各ポジションを表す。
/// </summary>
public sealed partial class EditablePosition : ObservableObject
{
    /// <summary>
    /// Each field becomes a generated public property, such as Index or X, that raises change
    /// notification when its value changes.
    /// </summary>
    [ObservableProperty] private int _index;
    [ObservableProperty] private string _name;
    [ObservableProperty] private string _meaning;
    [ObservableProperty] private double _x;
    [ObservableProperty] private double _y;
    [ObservableProperty] private int _rotation;

    public EditablePosition(int index, string name, string meaning, double x, double y, int rotation = 0)
    {
        // Setting the backing fields rather than the properties sets the starting values without
        // raising change notifications during construction.
        _index = index;
        _name = name;
        _meaning = meaning;
        _x = x;
        _y = y;
        _rotation = rotation;
    }
}

/// <summary>顧客一覧の表示用行。</summary>
public sealed record CustomerListItem(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    string GenderLabel,
    string LastReading);

/// <summary>スプレッド選択リストの表示用行。</summary>
public sealed record SpreadViewItem(
    string SpreadId,
    string DisplayName,
    string Description,
    bool Editable);

/// <summary>リーディング詳細/履歴の表示行。</summary>
public sealed record CardRow(
    int PositionIndex,
    string PositionName,
    string CardName,
    string Orientation,
    string Meaning,
    string Element = "",
    string Astrology = "",
    string Dignity = "",
    string Timing = "");
