// Does the host's part: for each line typed, calls the PluginBootstrap method of that name.
using System;
using System.Reflection;

internal static class Host
{
	private static void Main()
	{
		Type bootstrap = Assembly.Load("Bootstrapper").GetType("PluginBootstrap", true);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			try
			{
				bootstrap.GetMethod(line.Trim(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			}
			catch (Exception ex)
			{
				Exception error = ex.InnerException ?? ex;
				Console.WriteLine(error.GetType().FullName + ": " + error.Message);
			}
		}
	}
}
