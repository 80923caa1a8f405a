/*
 * Contract for supplying a TarotDeck through a single Load call.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Core.Services;

public interface IDeckProvider
{
    TarotDeck Load();
}
