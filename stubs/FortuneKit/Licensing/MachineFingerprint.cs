// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Security.Cryptography;
using System.Text;

namespace FortuneKit.Licensing;

/// <summary>PC を識別するマシンハッシュ。申請コードと認証時の照合は同じ計算を使う。</summary>
public static class MachineFingerprint
{
    /// <summary>この PC の識別情報（「マシン名|ユーザー名」）。</summary>
    public static string CurrentMachineInfo => $"{Environment.MachineName}|{Environment.UserName}";

    /// <summary>識別情報の SHA-256（16進大文字）。</summary>
    public static string Hash(string machineInfo) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machineInfo)));
}
