// Shared by the tests: the server stand-in runs inside this process, and each test starts the app
// afresh (new scene, new persistentDataPath) and drives it with the phone's input, as a user would.
using System;
using System.IO;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

public class ServerFixture : IDisposable
{
    public readonly WebApplication server = PollServer.Start();

    public void Dispose() { server.StopAsync().Wait(); }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<ServerFixture> { }

[Collection("app")]
public abstract class AppTest : IDisposable
{
    protected static readonly HttpClient http = new HttpClient();
    protected AppScene scene;
    protected Driver driver;
    protected string dataPath = Path.Combine(Path.GetTempPath(), "pollmap-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>A launch of the app on the phone: a new scene over the phone's persistent data.</summary>
    protected void Launch(int api = 24)
    {
        EngineHost.Reset();
        AppScene.SetPhone(api, dataPath);
        scene = AppScene.Build();
        driver = new Driver(scene);
        scene.Load();
    }

    /// <summary>A later launch: the onboarding key is already stored, so the map opens at once.</summary>
    protected void LaunchToMap(int api = 24)
    {
        AppScene.SetPhone(api, dataPath);
        PlayerPrefs.SetInt("onboarding", 0);
        Launch(api);
        Run("wait 1");
    }

    protected void Run(params string[] commands)
    {
        foreach (string command in commands) driver.Run(command);
    }

    protected void WaitUntil(Func<bool> condition, float seconds = 5)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds) driver.Frame();
        Assert.True(condition(), "timed out");
    }

    protected PinAnimatorController Pin(string booth)
    {
        return Array.Find(scene.pinManager.pins, p => p != null && p.data.name == booth);
    }

    protected string Get(string url) { return http.GetStringAsync(url).Result; }

    public void Dispose()
    {
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        Assert.Empty(EngineHost.exceptions);
        EngineHost.Reset();
    }
}
