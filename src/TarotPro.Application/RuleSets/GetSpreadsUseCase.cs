/*
 * Lists the spreads the catalogue offers, built-in and user-defined, in the catalogue's order.
 */
using TarotPro.Rulesets;

namespace TarotPro.Application.RuleSets;

/// <summary>選べるスプレッドの一覧を返す。</summary>
public sealed class GetSpreadsUseCase
{
    private readonly ISpreadCatalog _spreadCatalog;

    public GetSpreadsUseCase(ISpreadCatalog spreadCatalog) => _spreadCatalog = spreadCatalog;

    public IReadOnlyList<SpreadDescriptor> Execute() => _spreadCatalog.GetAll();
}
