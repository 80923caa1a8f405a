/*
 * Reading texts: the generator's sections and positions for a seeded Celtic Cross, the two-person
 * section that only the relationship spread's position names bring in, and ExecuteReadingUseCase
 * running and re-running the text through the real generator.
 */
using TarotPro.Application.Readings;
using TarotPro.Core.Domain;
using TarotPro.Text;

namespace TarotPro.Tests.Text;

public class ReadingTextTests
{
    [Fact]
    public void SeededCelticCrossTextHasItsSectionsPositionsAndCards()
    {
        var spread = TextTestKit.Catalog().GetRequired("TAROT_CELTIC_CROSS").Spread;
        // The fixed seed 42 makes the digital draw repeat, so every run checks the same ten cards
        // and the same text.
        var reading = TextTestKit.Engine.DrawDigital(new ReadingSubject("山田", "転職の時期", "仕事"), spread, new DrawOptions(), 42);

        var text = new ProfessionalReadingTextGenerator().Generate(reading, "仕事");

        // Assert.Equal compares sequences in order, so the headings must appear in exactly this
        // order, with the topic 仕事 inside the overview and message headings.
        var sections = ReadingTextSections.Split(text).ToList();
        Assert.Equal(
            ["【鑑定の概要（仕事）】", "【ポジション別の見立て】", "【カード同士の流れ】", "【カードの組み合わせ】",
             "【エレメンタル・ディグニティと占星対応】", "【クインテッセンス（全体の鍵）】", "【総合メッセージ（仕事）】",
             "【アドバイス】", "【時期の目安】", "【鑑定にあたって】"],
            sections.Select(s => s.Heading));
        Assert.All(sections, s => Assert.NotEmpty(s.Body));
        Assert.Equal(10, reading.Cards.Count);
        foreach (var c in reading.Cards)
            Assert.Contains($"■ {c.Position.Index}. {c.Position.Name}：{c.Card.JapaneseName}（{c.OrientationLabel}）", text);
    }

    [Fact]
    public void OnlyTheRelationshipSpreadGetsTheTwoPersonSection()
    {
        var catalog = TextTestKit.Catalog();
        // Both spreads are drawn with the same subject, seed 7 and topic, so the spread is the
        // only difference between the two texts.
        string Text(string spreadId) => new ProfessionalReadingTextGenerator().Generate(
            TextTestKit.Engine.DrawDigital(new ReadingSubject("佐藤", "", "恋愛"), catalog.GetRequired(spreadId).Spread, new DrawOptions(), 7), "恋愛");

        var relationship = Text("TAROT_RELATIONSHIP");
        // The heading and both phrases must all appear in the relationship spread's text.
        Assert.Contains("【二人の関係について】", relationship);
        Assert.Contains("お二人の本心は", relationship);
        Assert.Contains("二人の関係そのものを示す", relationship);
        // The Celtic Cross has no such position names, so its text must not contain the two-person
        // section.
        Assert.DoesNotContain("【二人の関係について】", Text("TAROT_CELTIC_CROSS"));
    }

    [Fact]
    public void ExecuteWritesTheTextAndRegenerateKeepsTheCardsWithTheNewQuestion()
    {
        var useCase = new ExecuteReadingUseCase(TextTestKit.Engine, TextTestKit.Catalog(), new ProfessionalReadingTextGenerator());

        var first = useCase.Execute(new ReadingRequest(
            "鈴木", "引っ越しの時期", "総合", "TAROT_THREE_PPF", DrawMode.DigitalShuffle, true, 7, null, ReversalMethod.Blocked));

        Assert.Equal(3, first.Reading.Cards.Count);
        // The question is quoted inside 「」 in the text.
        Assert.Contains("ご相談のテーマは「引っ越しの時期」", first.ReadingText);
        Assert.All(first.Reading.Cards, c => Assert.Contains(c.Card.JapaneseName, first.ReadingText));

        var again = useCase.RegenerateText(first.Reading, "鈴木", "資格試験の結果", "総合", ReversalMethod.Blocked);

        // An equal DrawSignature shows that the cards were kept rather than drawn again.
        Assert.Equal(first.Reading.DrawSignature, again.Reading.DrawSignature);
        Assert.Contains("ご相談のテーマは「資格試験の結果」", again.ReadingText);
        // No trace of the earlier question may remain once the text is regenerated.
        Assert.DoesNotContain("引っ越しの時期", again.ReadingText);
    }
}
