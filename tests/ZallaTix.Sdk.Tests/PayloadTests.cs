/*
 * Checks that TransformerProcessor with a StringTransformer passes p.on/ and s.on/ payloads
 * through unchanged. For any other payload it should return an empty string and write an error to
 * the console error stream. Also checks the NormalizePhone extension.
 */
using Xunit;
using ZallaTix.Sdk.Extensions;
using ZallaTix.Sdk.Services;

namespace ZallaTix.Sdk.Tests;

public class PayloadTests
{
    private static readonly TransformerProcessor Processor = new([new StringTransformer()]);

    [Theory]
    [InlineData("p.on/abc?x=1")]
    [InlineData("s.on/123")]
    public void AcceptedPayloadComesBackUnchanged(string payload)
    {
        Assert.Equal(payload, Processor.Process(payload));
    }

    [Fact]
    public void UnknownPayloadGivesEmptyAndAnErrorInTheHostLog()
    {
        var log = new StringWriter();
        var standardError = Console.Error;
        // Redirects Console.Error to capture the log, and the finally block restores it even when
        // the assertion fails.
        Console.SetError(log);
        try
        {
            Assert.Equal("", Processor.Process("https://example.org/P.ON"));
        }
        finally
        {
            Console.SetError(standardError);
        }

        Assert.Contains("Unknown QR payload", log.ToString());
    }

    [Theory]
    [InlineData("8 (916) 123-45-67", "+79161234567")]
    [InlineData("+7 916 123 45 67", "+79161234567")]
    [InlineData("123-45", "123-45")]
    [InlineData("+1 916 123 45 67", "+1 916 123 45 67")]
    public void NormalizePhoneBringsATillPhoneToOneForm(string typed, string expected)
    {
        Assert.Equal(expected, typed.NormalizePhone());
    }
}
