using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using GuardianApi;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Guardian.Tests;

// The settings are read when BaseBusiness and Barrel are first touched, so they are set as this assembly loads:
// the API stand-in's address on a free 127.0.0.1 port, and a fresh folder for the phone's storage.
static class TestSettings
{
    [ModuleInitializer]
    internal static void Init()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("GUARDIAN_API_URL", $"http://127.0.0.1:{port}/");
        Environment.SetEnvironmentVariable("GUARDIAN_DATA", Path.Combine(Path.GetTempPath(), "guardian-tests-" + Guid.NewGuid().ToString("N")));
    }
}

// The Guardian API stand-in, running in-process at GUARDIAN_API_URL for the tests of the "api" collection
public sealed class ApiFixture : IDisposable
{
    WebApplication app;

    public static string Url => Environment.GetEnvironmentVariable("GUARDIAN_API_URL");

    // for what the child's phone sends, and for the stand-in's test hooks (api/test/...)
    public HttpClient Http { get; } = new HttpClient { BaseAddress = new Uri(Url) };

    public ApiFixture() => Start();

    public void Start() => app = GuardianApiServer.Start(Url.TrimEnd('/'));

    public void Stop() { GuardianApiServer.Stop(app); app = null; }

    // what the phone shows while the API is down; the API is started again after
    public T Offline<T>(Func<T> step)
    {
        Stop();
        try
        {
            return step();
        }
        finally
        {
            Start();
        }
    }

    // GET path, or POST body to it; the JSON reply, or the text one
    public async Task<JToken> Send(string path, object body = null)
    {
        var response = body == null ? await Http.GetAsync(path)
            : await Http.PostAsync(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        var text = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        return text.StartsWith('{') || text.StartsWith('[') ? JToken.Parse(text) : new JValue(text);
    }

    public void Dispose()
    {
        if (app != null) Stop();
        Http.Dispose();
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture> { }
