using Xunit;

[Collection("Program")]
public class BatchModeTests
{
    [Fact]
    public void VersionPrintsTheVersionAndQuitsWithOne()
    {
        var (code, output) = StandIns.RunDesktop("-batchmode -version");
        Assert.Contains("AltTester(R) Desktop version: 2.3.0", output);
        Assert.Equal(1, code);
    }
}
