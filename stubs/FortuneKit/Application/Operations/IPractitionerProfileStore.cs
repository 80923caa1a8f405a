// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Application.Operations;

/// <summary>鑑定師プロフィールの保存先。保存が無ければ既定値を返す。</summary>
public interface IPractitionerProfileStore
{
    PractitionerProfile Load();
    void Save(PractitionerProfile profile);
}
