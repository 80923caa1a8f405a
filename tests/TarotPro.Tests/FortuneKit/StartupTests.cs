/*
 * The start route from the saved app state and the licence, and the practitioner profile store.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;

namespace TarotPro.Tests.FortuneKit;

public sealed class StartupTests : IDisposable
{
    private readonly TempFolder _temp = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void StartupRoute_FirstRun_NotActivated_Activated()
    {
        // A fresh key pair, so the test can sign a token the manager accepts.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var service = new LicenseService();
        var manager = new LicenseManager(service, key.ExportSubjectPublicKeyInfoPem(), _temp.File("license.token"));
        var appState = new JsonAppStateStore(_temp.File("app-state.json"));
        var route = new GetStartupRouteUseCase(appState, manager);

        // No saved state yet, so the route starts with diagnostics.
        Assert.Equal(StartupRoute.Diagnostics, route.Execute());

        // First run done but no licence, so the route moves to activation.
        appState.Save(appState.Load() with { FirstRunCompleted = true });
        appState.SetLastPdfFolder(_temp.File("pdf"));
        // SetLastPdfFolder keeps FirstRunCompleted already saved.
        Assert.Equal((true, _temp.File("pdf")), (appState.Load().FirstRunCompleted, appState.Load().LastPdfFolder));
        Assert.Equal(StartupRoute.Activation, route.Execute());

        // The token is bound to this manager's machine hash and signed with the key whose public
        // half it holds, so activation succeeds.
        manager.Activate(service.IssueToken("PRO-LICENSE", new[] { manager.MachineHash }, key, "purchase").Compact);
        Assert.Equal(StartupRoute.Dashboard, route.Execute());
    }

    [Fact]
    public void ProfileStore_ReturnsDefaults_ThenWhatWasSaved()
    {
        var defaults = new PractitionerProfile("タロット鑑定室", "鑑定師", "", "#0E6E5C");
        // The file and its folder do not exist yet, so Load returns the defaults passed in.
        var store = new JsonPractitionerProfileStore(_temp.File("profile/practitioner-profile.json"), defaults);
        Assert.Equal(defaults, store.Load());

        var saved = defaults with { Brand = "月の庭", PractitionerName = "星野 蒼" };
        store.Save(saved);
        // A new store instance reads back what the first one saved.
        Assert.Equal(saved, new JsonPractitionerProfileStore(_temp.File("profile/practitioner-profile.json"), defaults).Load());
    }
}
