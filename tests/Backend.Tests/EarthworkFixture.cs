/*
 * Prepares a clean environment and starts the app for tests. InitializeAsync drops and recreates
 * the MariaDB and CAP PostgreSQL databases, flushes the Redis database, and writes an empty
 * reports file. It then starts the GPS platform as a child process on GpsPort and polls it until
 * it answers. Next it builds the host with the connection settings from ConfigureWebHost and waits
 * for CAP. Test classes in the "app" collection share one instance. DisposeAsync stops the host
 * first, then the child process.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using DotNetCore.CAP;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Npgsql;
using StackExchange.Redis;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// The program as its users reach it: the real startup on fresh test databases (MariaDB, CAP's PostgreSQL
/// store, a Redis database of its own) and the GPS platform stand-in on its own port, fed from a reports file.
/// Names can be changed with TEST_DB, TEST_CAP_DB, TEST_REDIS_DB and TEST_GPS_PORT so that runs do not meet.
/// </summary>
public class EarthworkFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

    public readonly string Database = Env("TEST_DB", "earthwork_test");
    public readonly string CapDatabase = Env("TEST_CAP_DB", "earthwork_test_cap");
    public readonly int RedisDatabase = int.Parse(Env("TEST_REDIS_DB", "1"));
    public readonly int GpsPort = int.Parse(Env("TEST_GPS_PORT", "5152"));
    /// <summary>
    /// The port is part of the file name, so runs with different TEST_GPS_PORT values never
    /// overwrite each other's reports.
    /// </summary>
    public string ReportsPath => Path.Combine(Path.GetTempPath(), $"gps51-reports-{GpsPort}.json");
    public string DbConnection => $"Server=127.0.0.1;Port=3306;Database={Database};User ID=earthwork;Password=earthwork;";
    public string RedisConnection => $"127.0.0.1:6379,defaultDatabase={RedisDatabase}";
    Process _gps;

    /// <summary>
    /// These settings override the app's own configuration. They take effect when the host is built
    /// at the Server access, which comes after the databases are recreated.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", DbConnection);
        builder.UseSetting("ConnectionStrings:Cap", $"Host=127.0.0.1;Port=5432;Database={CapDatabase};Username=earthwork;Password=earthwork");
        builder.UseSetting("ConnectionStrings:Redis", RedisConnection);
        builder.UseSetting("Gps51:BaseUrl", $"http://127.0.0.1:{GpsPort}");
    }

    public async Task InitializeAsync()
    {
        await using (var mariadb = new MySqlConnection("Server=127.0.0.1;Port=3306;User ID=earthwork;Password=earthwork;"))
        {
            await mariadb.OpenAsync();
            await new MySqlCommand($"DROP DATABASE IF EXISTS `{Database}`; CREATE DATABASE `{Database}` CHARACTER SET utf8mb4;", mariadb).ExecuteNonQueryAsync();
        }
        // This connects to the postgres database because a database cannot be dropped over a
        // connection to itself. WITH (FORCE) closes any other sessions still open on it.
        await using (var postgres = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=postgres;Username=earthwork;Password=earthwork"))
        {
            await postgres.OpenAsync();
            await new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{CapDatabase}\" WITH (FORCE)", postgres).ExecuteNonQueryAsync();
            await new NpgsqlCommand($"CREATE DATABASE \"{CapDatabase}\"", postgres).ExecuteNonQueryAsync();
        }
        // FlushDatabaseAsync is an admin command, so it needs allowAdmin=true.
        using (var redis = await ConnectionMultiplexer.ConnectAsync("127.0.0.1:6379,allowAdmin=true"))
            await redis.GetServer("127.0.0.1", 6379).FlushDatabaseAsync(RedisDatabase);

        // With no arguments the file holds [], so the GPS process starts on a file that parses and
        // contains no reports.
        await WriteReportsAsync();
        // For example, testDir root/tests/Backend.Tests/bin/Debug/net8.0 gives framework net8.0,
        // configuration Debug, and root five levels up. TrimEnd stops a trailing slash from making
        // GetFileName return empty.
        var testDir = AppContext.BaseDirectory.TrimEnd('/');
        var framework = Path.GetFileName(testDir);
        var configuration = Path.GetFileName(Path.GetDirectoryName(testDir));
        var root = Path.GetFullPath(Path.Combine(testDir, "../../../../.."));
        var gpsDll = Path.Combine(testDir, "Gps51Platform.dll");
        if (!File.Exists(gpsDll))
            gpsDll = Path.Combine(root, "stubs/Gps51Platform/bin", configuration, framework, "Gps51Platform.dll");
        _gps = Process.Start(new ProcessStartInfo("dotnet", $"\"{gpsDll}\" --urls http://127.0.0.1:{GpsPort} --reports \"{ReportsPath}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });
        // Reading stdout keeps the pipe drained, so the child process never blocks on writes.
        _gps.OutputDataReceived += (_, _) => { };
        _gps.BeginOutputReadLine();
        using var probe = new HttpClient();
        await WaitForAsync(async () =>
        {
            // The geofences action needs no reports, so any success status means the server is
            // listening. A refused connection counts as not ready yet.
            try { return (await probe.PostAsync($"http://127.0.0.1:{GpsPort}/webapi?action=geofences", JsonContent.Create(new { }))).IsSuccessStatusCode; }
            catch (HttpRequestException) { return false; }
        }, "the GPS platform stand-in to start");

        // Accessing Server builds and starts the test host.
        _ = Server;
        await WaitForAsync(() => Task.FromResult(Services.GetRequiredService<IBootstrapper>().IsStarted), "CAP to start");
        // CAP keeps a message published in its first moments for its retry processor: let it settle.
        await Task.Delay(2000);
    }

    public new async Task DisposeAsync()
    {
        await base.DisposeAsync();
        if (_gps is { HasExited: false })
            _gps.Kill(true);
    }

    /// <summary>Writes the device reports that the GPS platform stand-in answers from.</summary>
    public Task WriteReportsAsync(params object[] reports)
        => File.WriteAllTextAsync(ReportsPath, JsonSerializer.Serialize(reports, JsonSerializerOptions.Web));

    /// <summary>Publishes on a CAP topic through the program's own CAP publisher.</summary>
    public Task PublishAsync(string topic, object body = null)
        => Services.GetRequiredService<DotNetCore.CAP.ICapPublisher>().PublishAsync(topic, body);

    /// <summary>Polls until the condition holds, failing after the timeout.</summary>
    public static async Task WaitForAsync(Func<Task<bool>> condition, string what, int seconds = 30)
    {
        // The deadline is fixed once, before the first poll. Polls run every 250 ms, so a
        // 30-second limit allows about 120 checks.
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!await condition())
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException($"Timed out waiting for {what}.");
            await Task.Delay(250);
        }
    }
}

/// <summary>
/// The "app" collection hands one fixture to every test class in it, so databases and processes are
/// set up once.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<EarthworkFixture>
{
}
