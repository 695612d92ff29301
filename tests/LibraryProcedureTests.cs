/*
 * Runs procedures under a ProcedureManager. One test runs a sequence of actions around a
 * half-second wait and a nested sequence. The other runs ProcedureWww against a local
 * CouponServer, a port with no listener, and a listener that never answers. Download starts a
 * request and alternates 10 ms sleeps with 0.02 s engine steps, so a real network reply can arrive
 * between steps.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Fenvaria;
using UnityEngine;
using Xunit;

public class LibraryProcedureTests : EngineTest
{
    [Fact]
    public void SequenceRunsItsStepsOverFrames()
    {
        new GameObject("procedures").AddComponent<ProcedureManager>();
        var log = new List<string>();
        var wait = new ProcedureWaitForSeconds(0.5f);
        var sequence = new ProcedureSequence(new ProcedureAction(() => log.Add("a")), wait,
            new ProcedureAction(() => log.Add("b")), new ProcedureSequence(new ProcedureAction(() => log.Add("c"))));
        sequence.Start();
        // Start runs the leading action at once and holds at the wait.
        Assert.Equal(new[] { "a" }, log);
        // 0.46 s is short of the 0.5 s wait. By 0.56 s, the remaining action and the nested
        // sequence have run.
        Engine.Run(0.46f);
        Assert.False(wait.isFinished);
        Engine.Run(0.1f);
        Assert.Equal(new[] { "a", "b", "c" }, log);
        Assert.True(sequence.isFinished);
    }

    static ProcedureWww Download(string url, float timeout = -1)
    {
        var www = new ProcedureWww(url, timeout);
        www.Start();
        // 500 rounds of 10 ms bound the real-time wait, so a stuck request fails the assertion
        // rather than hanging.
        for (int i = 0; i < 500 && !www.isFinished; i++)
        {
            Thread.Sleep(10);
            Engine.Step(0.02f);
        }
        Assert.True(www.isFinished);
        return www;
    }

    [Fact]
    public void DownloadsFromALoopbackServerAndReportsFailures()
    {
        new GameObject("procedures").AddComponent<ProcedureManager>();
        string codes = Path.GetTempFileName();
        File.WriteAllText(codes, "CODE1 remove-ads\n");
        int port = FreePort();
        var server = new CouponServer.Server(port, codes);
        server.Start();
        try
        {
            var ok = Download("http://127.0.0.1:" + port + "/redeem?code=CODE1");
            Assert.True(ok.success);
            Assert.Contains("result=\"ok\"", ok.text);
        }
        finally
        {
            server.Stop();
            File.Delete(codes);
        }

        // A newly found free port has no listener, so the request fails with an error and no text.
        var failed = Download("http://127.0.0.1:" + FreePort() + "/redeem?code=CODE1");
        Assert.False(failed.success);
        Assert.NotNull(failed.error);
        Assert.Null(failed.text);

        var silent = new TcpListener(IPAddress.Loopback, 0); // accepts but never answers
        silent.Start();
        // With a 0.2 s timeout, the request finishes without success while the underlying request
        // is still not done.
        var timedOut = Download("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/", 0.2f);
        Assert.False(timedOut.success || timedOut.www.isDone);
        silent.Stop();
    }
}
