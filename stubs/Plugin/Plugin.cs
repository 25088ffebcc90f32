// Stand-in for the plugin that the bootstrapper loads, which is not here: it reports, on the console and in
// plugin.log in the working folder, that it started (domain, file, options), runs until it is stopped, then that it stopped.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

internal static class Plugin
{
	private static void Report(string text)
	{
		Console.WriteLine(text);
		File.AppendAllText("plugin.log", text + Environment.NewLine);
	}

	private static void Main(string[] args)
	{
		Report("started in " + AppDomain.CurrentDomain.FriendlyName + " from " + Assembly.GetExecutingAssembly().Location + " with " + string.Join(" ", args));
		try
		{
			Thread.Sleep(Timeout.Infinite);
		}
		finally
		{
			Report("stopped");
		}
	}
}
