// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using PdfSharp.Pdf.IO;

namespace FortuneKit.Pdf;

/// <summary>書き出し済み PDF のページ数を数える。</summary>
public static class PdfPageCounter
{
    public static int Count(string path)
    {
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        return document.PageCount;
    }
}
