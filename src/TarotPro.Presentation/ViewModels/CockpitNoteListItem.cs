/*
 * Immutable record for one note list entry, compared by value across all six fields.
 */
using System;

namespace TarotPro.Presentation.ViewModels;

public sealed record CockpitNoteListItem(
    string EntryId,
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string DisplayText);
