using System.Diagnostics;
using Autofac;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.AppInsights;
using Xunit;

namespace ManicTimeServer.Tests;

public class ShellTests
{
	private static (Process Process, List<string> Lines) StartProgram(string dir, int port, params string[] args)
	{
		File.WriteAllText(Path.Combine(dir, "settings.json"),
			$$"""{ "url": "http://127.0.0.1:{{port}}", "dataDir": "Data", "logsDir": "Logs", "appInsights": { "sampling": { "percentage": 50 } } }""");
		var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
		foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "ManicTimeServer.dll"), "--settings", Path.Combine(dir, "settings.json") }.Concat(args))
		{
			startInfo.ArgumentList.Add(arg);
		}

		var process = Process.Start(startInfo)!;
		var lines = new List<string>();
		while (lines.LastOrDefault()?.Contains("started.") != true)
		{
			lines.Add(process.StandardOutput.ReadLine() ?? throw new Exception(string.Join("\n", lines)));
		}

		return (process, lines);
	}

	private static int FreePort()
	{
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	private static List<string> Interrupt(Process process, List<string> lines)
	{
		Process.Start("kill", ["-INT", process.Id.ToString()])!.WaitForExit();
		lines.AddRange(process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries));
		Assert.True(process.WaitForExit(30000));
		return lines;
	}

	[Fact]
	public async Task ProgramStartsServesAndStopsOnInterrupt()
	{
		var dir = Directory.CreateTempSubdirectory("mts").FullName;
		var port = FreePort();
		var (process, lines) = StartProgram(dir, port);

		Assert.True(Directory.Exists(Path.Combine(dir, "Data")));
		HttpResponseMessage response = null;
		for (var i = 0; i < 100 && response == null; i++)
		{
			response = await new HttpClient().GetAsync($"http://127.0.0.1:{port}/").ContinueWith(t => t.IsFaulted ? null : t.Result);
			await Task.Delay(100);
		}

		Assert.Equal(404, (int)response!.StatusCode);

		lines = Interrupt(process, lines);
		Assert.Equal(0, process.ExitCode);
		Assert.Matches("^ManicTime Server .+ stopped.$", lines.Last());
		var logText = File.ReadAllText(Path.Combine(dir, "Logs", "ManicTimeServer.log"));
		Assert.Contains("Sampling enabled: {\"Percentage\":50.0", logText);
		Assert.Contains("Stopping server (SIGINT received)", logText);
	}

	[Fact]
	public void JsonOptionWritesEachConsoleLineAsJsonObject()
	{
		var (process, lines) = StartProgram(Directory.CreateTempSubdirectory("mts").FullName, FreePort(), "--json");
		lines = Interrupt(process, lines);

		Assert.All(lines.Select(JObject.Parse), line => Assert.Equal("Info", (string)line["Type"]));
		Assert.Matches("^ManicTime Server .+ stopped.$", (string)JObject.Parse(lines.Last())["Message"]);
	}

	[Fact]
	public void DataProtectionKeysAreStoredEncryptedAndReadBackAfterRestart()
	{
		string protectedValue, dir;
		using (var server = new TestServer())
		{
			dir = server.Dir;
			protectedValue = server.Resolve<IDataProtectionProvider>().CreateProtector("test").Protect("secret");
			using (File.Open(Assert.Single(Directory.GetFiles(Path.Combine(dir, "Data", "AuthenticationData"))), FileMode.Open, FileAccess.Read, FileShare.None))
			{
				Assert.Empty(server.Container.Resolve<XmlFileKeyRepository>().GetAllElements());
			}
		}

		var keysDir = Path.Combine(dir, "Data", "AuthenticationData");
		var keyFile = Assert.Single(Directory.GetFiles(keysDir));
		Assert.DoesNotContain("<key", File.ReadAllText(keyFile));
		File.WriteAllText(Path.Combine(keysDir, "broken.key"), "not encrypted");

		using (var server = new TestServer(null, dir))
		{
			Assert.Equal("secret", server.Resolve<IDataProtectionProvider>().CreateProtector("test").Unprotect(protectedValue));
			Assert.False(File.Exists(Path.Combine(keysDir, "broken.key")));
		}
	}

	[Fact]
	public void RelativeScreenshotsDirStartsAtSettingsFolder()
	{
		using var server = new TestServer(new { screenshots = new { dir = "Shots" } });

		Assert.True(Directory.Exists(Path.Combine(server.Dir, "Shots")));
	}

	[Fact]
	public void SamplingProcessorSetsFullSamplingForExcludedCategoryAndSeverity()
	{
		var next = new RecordingProcessor();
		var processor = new ExtendedSamplingTelemetryProcessor(next, ["Oblatix"], SeverityLevel.Warning);
		var excludedCategory = new TraceTelemetry("a", SeverityLevel.Information);
		excludedCategory.Properties["CategoryName"] = "oblatix.ManicTime.Server";
		var other = new TraceTelemetry("c", SeverityLevel.Information);
		other.Properties["CategoryName"] = "Microsoft.AspNetCore";
		ISupportSampling[] telemetries = [excludedCategory, new TraceTelemetry("b", SeverityLevel.Error), other];

		foreach (var telemetry in telemetries)
		{
			telemetry.SamplingPercentage = 10;
			processor.Process((ITelemetry)telemetry);
		}

		Assert.Equal([100, 100, 10], telemetries.Select(t => t.SamplingPercentage));
		Assert.Equal(3, next.Count);
	}

	private class RecordingProcessor : ITelemetryProcessor
	{
		public int Count { get; private set; }

		public void Process(ITelemetry item) => Count++;
	}
}
