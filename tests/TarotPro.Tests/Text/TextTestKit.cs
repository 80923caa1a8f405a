/*
 * Shared pieces for the Text tests: the real engine over the shipped deck and the real spread
 * catalogue over a user spread store on a fresh temporary path.
 */
using TarotPro.Core.Services;
using TarotPro.Rulesets;

namespace TarotPro.Tests.Text;

internal static class TextTestKit
{
    public static readonly TarotEngine Engine = new();

    public static DefaultSpreadCatalog Catalog() =>
        new(new JsonUserSpreadStore(Path.Combine(Path.GetTempPath(), $"tarot-text-{Guid.NewGuid():N}.json")));
}
