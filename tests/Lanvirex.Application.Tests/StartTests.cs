/*
 * Checks that an unknown bar model key gets a 400 JSON response with code BarModel1002 and a
 * message containing the key.
 */
using Xunit;

namespace Lanvirex.Application.Tests;

public class StartTests : IClassFixture<AppFixture>
{
    private readonly AppFixture _app;

    public StartTests(AppFixture app)
    {
        _app = app;
    }

    [Fact]
    public async Task UnknownModelAnswersBarModel1002AsJson()
    {
        var (status, body) = await _app.Get("api/barModel/getModelSchema?modelKey=x");

        Assert.Equal(400, status);
        Assert.Equal("BarModel1002", (string)body["code"]);
        Assert.Contains("x", (string)body["message"]);
    }
}
