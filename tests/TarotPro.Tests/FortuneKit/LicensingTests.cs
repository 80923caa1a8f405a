/*
 * Licence activation end to end: the app's request code, the seller's LicenseCli signing with a key
 * pair of the test's own, and LicenseManager verifying it. The app's embedded key refuses them all.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;
using TarotPro.Desktop;

namespace TarotPro.Tests.FortuneKit;

public sealed class LicensingTests : IDisposable
{
    private readonly TempFolder _temp = new();

    public void Dispose() => _temp.Dispose();

    /// <summary>
    /// Where GenerateKeys writes the private key; PublicKeyPem reads its public half from the same
    /// folder.
    /// </summary>
    private string PrivateKey => _temp.File("keys/license-private-key.pem");

    /// <summary>
    /// Read at each use, so it matches whichever key pair the latest IssueFor generated.
    /// </summary>
    private string PublicKeyPem => File.ReadAllText(_temp.File("keys/license-public-key.pem"));

    /// <summary>
    /// Runs the whole flow: new key pair, a request code from this app, and a token signed by
    /// LicenseCli for that request.
    /// </summary>
    private string IssueFor(string machineInfo)
    {
        LicenseCli.GenerateKeys(_temp.File("keys"));
        string request = new CreateManualActivationRequestUseCase()
            .Execute("PRO-LICENSE", machineInfo).RequestCode;
        LicenseCli.IssueToken(PrivateKey, request, "purchase", _temp.File("token.txt"));
        return File.ReadAllText(_temp.File("token.txt"));
    }

    [Fact]
    public void RequestCode_IssuedByLicenseCli_IsAcceptedOnThisMachineOnly()
    {
        string tokenPath = _temp.File("state/license-premium.token");
        var service = new LicenseService();

        string otherMachine = IssueFor("OTHER-PC|someone");
        // The token is bound to another machine's info, so activation here must fail.
        Assert.False(new ActivateLicenseUseCase(new LicenseManager(service, PublicKeyPem, tokenPath)).Execute(otherMachine).IsActivated);

        // Built from this machine's info, so the token's binding matches and activation succeeds.
        string token = IssueFor(MachineFingerprint.CurrentMachineInfo);
        var activated = new ActivateLicenseUseCase(new LicenseManager(service, PublicKeyPem, tokenPath)).Execute(token);
        Assert.True(activated.IsActivated, activated.Detail);
        // A new start reads the stored token back.
        Assert.True(new GetLicenseStatusUseCase(new LicenseManager(service, PublicKeyPem, tokenPath)).Execute().IsActivated);
    }

    [Fact]
    public void TokensSignedByAnotherKey_AndEveryTestToken_AreRefusedByTheAppsEmbeddedKey()
    {
        string token = IssueFor(MachineFingerprint.CurrentMachineInfo);
        using var foreign = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // Signed by a key the manager does not know, and bound to no machine.
        string unbound = new LicenseService().IssueToken("TRP-00001", Array.Empty<string>(), foreign, "batch").Compact;
        string[] parts = token.Split('.');
        // The last two characters of the payload part are replaced with "AA", so the payload no
        // longer matches its signature.
        string forgedPayload = parts[0][..^2] + "AA." + parts[1];

        var ownKey = new LicenseManager(new LicenseService(), PublicKeyPem, _temp.File("a.token"));
        Assert.False(ownKey.Activate(unbound).IsActivated);
        Assert.False(ownKey.Activate(forgedPayload).IsActivated);

        // The app's embedded key signed none of these tokens, so each is refused.
        var appKey = new LicenseManager(new LicenseService(), TarotAppPlatform.LicensePublicKeyPem, _temp.File("b.token"));
        foreach (string t in new[] { token, unbound, forgedPayload })
        {
            Assert.False(appKey.Activate(t).IsActivated);
        }
        // A refused token leaves no token file, and the status stays not activated.
        Assert.False(File.Exists(_temp.File("b.token")));
        Assert.False(appKey.GetStatus().IsActivated);
    }

    [Fact]
    public void LicenseCli_Keygen_Batch_AndMissingKey()
    {
        LicenseCli.GenerateKeys(_temp.File("keys"));
        Assert.Contains("PRIVATE KEY", File.ReadAllText(PrivateKey));
        Assert.Contains("PUBLIC KEY", PublicKeyPem);

        LicenseCli.GenerateBatch(PrivateKey, 3, _temp.File("batch.tsv"), "TP");
        string[] lines = File.ReadAllLines(_temp.File("batch.tsv"));
        // Three tokens give four lines; the last line's second tab-separated field is a token.
        Assert.Equal(4, lines.Length);
        string batchToken = lines[3].Split('\t')[1];
        Assert.True(new LicenseManager(new LicenseService(), PublicKeyPem, _temp.File("t")).Activate(batchToken).IsActivated);

        var output = new StringWriter();
        TextWriter original = Console.Out;
        // Console.Out is swapped to capture what the CLI prints and is put back in finally so
        // later output is not lost if the call throws.
        Console.SetOut(output);
        try
        {
            LicenseCli.GenerateBatch(_temp.File("missing.pem"), 3, _temp.File("none.tsv"), "TP");
        }
        finally
        {
            Console.SetOut(original);
        }
        // With no key file the CLI names the --key option and writes no output file.
        Assert.Contains("--key", output.ToString());
        Assert.False(File.Exists(_temp.File("none.tsv")));
    }
}
