namespace TarotPro.Tests.Application;

/// <summary>A fresh folder under the temp path for one test, deleted afterwards.</summary>
public abstract class TempFolder : IDisposable
{
    protected string Dir { get; } = Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "tarotpro-app-tests", Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(Dir, recursive: true);
}
