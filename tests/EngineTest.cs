using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The engine's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Resets the engine, seeds Random, keeps PlayerPrefs in a temporary file and captures what the
/// game prints; a test fails when a game message threw.
/// </summary>
public abstract class EngineTest : IDisposable
{
    readonly StringWriter _output = new StringWriter();
    readonly TextWriter _console = Console.Out;

    protected EngineTest()
    {
        Engine.Reset();
        UnityEngine.Random.InitState(1);
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        OnePF.OpenIAB.Reset();
        AppodealAds.Unity.Api.Appodeal.available = true;
        Fenvaria.Log.enabled = true;
        Console.SetOut(_output);
    }

    protected string printed { get { return _output.ToString(); } }

    /// <summary>
    /// A loopback port of the test's own for the coupon server stand-in.
    /// </summary>
    protected static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public virtual void Dispose()
    {
        Console.SetOut(_console);
        File.Delete(PlayerPrefs.path);
        Assert.Empty(Engine.exceptions);
    }
}
