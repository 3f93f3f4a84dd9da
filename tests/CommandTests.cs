/*
 * Runs the command's assembly under dotnet as a child process and checks the lines it prints. The
 * tests send to one node, started in-process on a free loopback port the first time the class is
 * used. All tests share that node, so each test uses its own blockchain key unless the test is
 * about linking blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

public class CommandTests
{
    private static readonly string node = start();

    private static string start()
    {
        // Binding port 0 lets the OS choose a free port, which is then released for the node to
        // take.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var uri = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // The listener starts before listen returns, so requests can follow at once, and the
        // serving task keeps running.
        Stubs.Node.listen(uri + "/");
        return uri;
    }

    private static string[] run(params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        info.ArgumentList.Add(typeof(Milk.Client).Assembly.Location);
        foreach (var arg in args) info.ArgumentList.Add(arg);
        using var process = Process.Start(info);
        // Reading output asynchronously before waiting stops the child from blocking on a full
        // pipe, and the child is killed after 60 seconds.
        var output = process.StandardOutput.ReadToEndAsync();
        if (!process.WaitForExit(60000)) process.Kill();
        return output.Result.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    [Theory]
    [InlineData("Missing parameters")]
    [InlineData("Missing boostrapUri", "--signature", "A", "-x", "k")]
    [InlineData("Missing blockchainKey", "--signature", "A", "-b", "http://127.0.0.1:1")]
    [InlineData("Missing document signature", "-b", "http://127.0.0.1:1", "-x", "k")]
    public void printsErrorAndUsage(string error, params string[] args)
    {
        var lines = run(args);
        // Each error case prints the message followed by two usage lines.
        Assert.Equal(3, lines.Length);
        Assert.Equal(error, lines[0]);
        Assert.StartsWith("command [--nickname {myNickname}] --filename {filename}", lines[1]);
        Assert.StartsWith("command [--nickname {myNickname}] --signature {signature}", lines[2]);
    }

    [Fact]
    public void putsSignatureOfFile()
    {
        const string sha256 = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "abc");
        var lines = run("--nickname", "me", "--filename", file, "--note", "first", "-b", node, "-x", "file");
        // lines[0] is the drop as sent, and lines[1] is the block the node returns with that drop
        // inside.
        Assert.Equal(sha256, (string)JObject.Parse(lines[0])["content"]["signature"]);
        var drop = JObject.Parse(lines[1])["drop"]["content"];
        Assert.Equal(sha256, (string)drop["signature"]);
        Assert.Equal("me", (string)drop["nickname"]);
    }

    [Fact]
    public void reportsFailedPut()
    {
        var lines = run("--signature", "A", "-b", "http://127.0.0.1:1", "-x", "k");
        // Loopback port 1 is expected to refuse the connection, so only one error line naming the
        // URI appears.
        Assert.Contains("127.0.0.1:1", Assert.Single(lines));
    }

    [Fact]
    public void chainsDropsOnOneKey()
    {
        var first = JObject.Parse(run("--signature", "A", "-b", node, "-x", "chain")[1]);
        // A drop on another key in between must not break the link, since each key keeps its own
        // chain.
        run("--signature", "C", "-b", node, "-x", "other");
        var second = JObject.Parse(run("--signature", "B", "-b", node, "-x", "chain")[1]);
        Assert.Equal((string)first["hash"], (string)second["previousHash"]);
        Assert.Equal("B", (string)second["drop"]["content"]["signature"]);
    }
}
