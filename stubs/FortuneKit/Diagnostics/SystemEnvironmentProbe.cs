// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Runtime.InteropServices;

namespace FortuneKit.Diagnostics;

/// <summary>この PC の環境（OS・CPU・メモリ・データフォルダの書き込み可否）。</summary>
public sealed record EnvironmentSnapshot(
    string OsDescription,
    string Architecture,
    int ProcessorCount,
    long TotalMemoryBytes,
    bool VectorInstructionsSupported,
    string DataFolder,
    bool DataFolderWritable);

/// <summary>環境の調査。</summary>
public interface IEnvironmentProbe
{
    EnvironmentSnapshot Probe();
}

/// <summary>実機の環境を調べる。データフォルダは LocalApplicationData 配下のアプリ名フォルダ。</summary>
public sealed class SystemEnvironmentProbe(string appName) : IEnvironmentProbe
{
    public EnvironmentSnapshot Probe()
    {
        string dataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName);
        return new EnvironmentSnapshot(
            RuntimeInformation.OSDescription,
            RuntimeInformation.OSArchitecture.ToString(),
            Environment.ProcessorCount,
            GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
            System.Runtime.Intrinsics.X86.Avx2.IsSupported || System.Runtime.Intrinsics.Arm.AdvSimd.IsSupported,
            dataFolder,
            CanWrite(dataFolder));
    }

    private static bool CanWrite(string folder)
    {
        try
        {
            Directory.CreateDirectory(folder);
            string probe = Path.Combine(folder, $".write-test-{Guid.NewGuid():N}");
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
