/*
 * Starts the program in memory through WebApplicationFactory, points its first database connection
 * at a SQLite file, and gives tests an HttpClient for the API and a SqlSugar client on the same
 * file. Tests seed rows with Insert or Db, call the API with Get or Post, and get back the status
 * code and the parsed JSON body. xUnit builds one fixture per test class, so all tests of a class
 * share the host and its rows.
 */
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqlSugar;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanvirex.Application.Tests;

/// <summary>
/// The real program on its own temp SQLite file; test classes run one at a time, so the host's
/// static App state belongs to the class that runs.
/// </summary>
public class AppFixture : IDisposable
{
    /// <summary>
    /// A new GUID in the file name gives each fixture its own database file, so rows seeded by one
    /// test class never reach another.
    /// </summary>
    public AppFixture() : this(Path.Combine(Path.GetTempPath(), $"lanvirex-{Guid.NewGuid():N}.db"))
    {
    }

    internal AppFixture(string dbFile, bool enableInitDb = true)
    {
        DbFile = dbFile;
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
        {
            // Overrides the connection string of the first entry under
            // DbConnection:ConnectionConfigs; 0 is the array position in configuration.
            b.UseSetting("DbConnection:ConnectionConfigs:0:ConnectionString", $"DataSource={dbFile}");
            b.UseSetting("DbConnection:ConnectionConfigs:0:DbSettings:EnableInitDb", enableInitDb.ToString());
        });
        Client = Factory.CreateClient();
        Db = Factory.Services.GetRequiredService<ISqlSugarClient>();
    }

    public string DbFile { get; }
    public WebApplicationFactory<Program> Factory { get; }
    public HttpClient Client { get; }
    public ISqlSugarClient Db { get; }

    public T Insert<T>(T row) where T : class, new()
    {
        Db.Insertable(row).ExecuteCommand();
        return row;
    }

    public async Task<(int Status, JToken Body)> Get(string url)
    {
        return await Read(await Client.GetAsync(url));
    }

    public async Task<(int Status, JToken Body)> Post(string url, object body)
    {
        var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        return await Read(await Client.PostAsync(url, content));
    }

    private static async Task<(int, JToken)> Read(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        try
        {
            // An empty body gives a null token; a body that is not JSON falls to the catch and
            // comes back as a string token.
            return ((int)response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }
        catch (JsonReaderException)
        {
            return ((int)response.StatusCode, text);
        }
    }

    public void Dispose()
    {
        Factory.Dispose();
    }
}
