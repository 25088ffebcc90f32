using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

public class PluginBootstrapTests
{
	static PluginBootstrapTests()
	{
		string output = AppDomain.CurrentDomain.BaseDirectory;
		// Runs in a fresh temp folder so plugin.log and the copies never meet another run's files.
		Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		File.Copy(Path.Combine(output, "Plugin.exe"), "2318618398");
		File.Copy(Path.Combine(output, "Plugin.pdb"), "1048462010");
	}

	// Waits until the plugin's last report starts with the text given; returns the folder of the copy that it names.
	private static string AwaitReport(string start)
	{
		// Polls up to 100 times at 50 ms, about five seconds, before timing out.
		for (int i = 0; i < 100; i++)
		{
			string[] lines = File.Exists("plugin.log") ? File.ReadAllLines("plugin.log") : new string[0];
			if (lines.Length > 0 && lines[lines.Length - 1].StartsWith(start))
			{
				string[] words = lines[lines.Length - 1].Split(' ');
				// Word four is the path after "from"; a report without one, such as "stopped",
				// gives null.
				return words.Length > 4 ? Path.GetDirectoryName(words[4]) : null;
			}
			Thread.Sleep(50);
		}
		throw new TimeoutException(start);
	}

	[Fact]
	public void LoadsRestartsAndUnloadsThePlugin()
	{
		string started = "started in Plugin2655353279 from " + Path.GetTempPath();
		// An earlier log line could otherwise satisfy the wait immediately.
		File.Delete("plugin.log");
		PluginBootstrap.CreatePluginDomain();
		string first = AwaitReport(started);
		Assert.Equal("Plugin2655353279", PluginBootstrap.PluginDomain.FriendlyName);
		Assert.EndsWith(" with ec", File.ReadAllText("plugin.log").Trim());
		Assert.True(File.Exists(Path.Combine(first, "2228833723.1647628427")));

		PluginBootstrap.RestartPlugin();
		string second = AwaitReport(started);
		Assert.NotEqual(first, second);
		Assert.False(Directory.Exists(first));

		PluginBootstrap.UnloadPluginDomain();
		AwaitReport("stopped");
		Assert.False(Directory.Exists(second));
		Assert.Null(PluginBootstrap.PluginDomain);
	}

	[Fact]
	public void RejectsBadFilesAndCallsOutOfOrder()
	{
		FieldInfo pluginAssemblyName = typeof(PluginBootstrap).GetField("pluginAssemblyName", BindingFlags.NonPublic | BindingFlags.Static);
		// Clears the cached name so the bad file is actually read.
		pluginAssemblyName.SetValue(null, null);
		File.Move("2318618398", "plugin");
		File.WriteAllText("2318618398", "no assembly");
		Assert.Throws<ArgumentException>(() => PluginBootstrap.CreatePluginDomain());
		File.Delete("2318618398");
		File.Move("plugin", "2318618398");

		// No domain exists yet, so unloading must fail.
		Assert.Throws<InvalidOperationException>(() => PluginBootstrap.UnloadPluginDomain());
		PluginBootstrap.CreatePluginDomain();
		Assert.Throws<InvalidOperationException>(() => PluginBootstrap.CreatePluginDomain());
		PluginBootstrap.UnloadPluginDomain();
	}
}
