/*
 * Pairs each spread definition with catalogue metadata and declares a catalogue that lists, looks
 * up and refreshes these descriptors.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Rulesets;

public sealed record SpreadDescriptor(
    string SpreadId,
    string DisplayName,
    string Category,
    bool Editable,
    string Description,
    SpreadDefinition Spread);

public interface ISpreadCatalog
{
    IReadOnlyList<SpreadDescriptor> GetAll();
    SpreadDescriptor GetRequired(string spreadId);
    void Refresh();
}
