using System;
using System.Reflection;
using System.Threading;

namespace RagePluginHook.Bootstrapper
{
	public enum PluginOptions
	{
		ec
	}

	/// <summary>
	/// Called by reference across domains.
	/// </summary>
	public class Loader : MarshalByRefObject
	{
		private Thread pluginThread;

		public void Initialize(PluginOptions options, string path, AssemblyName assemblyName)
		{
			MethodInfo entryPoint = Assembly.LoadFrom(path).EntryPoint;
			// The entry point gets one argument: the option's name, such as "ec".
			pluginThread = new Thread(() => entryPoint.Invoke(null, new object[] { new string[] { options.ToString() } }));
			pluginThread.Start();
		}

		public void Uninitialize()
		{
			pluginThread.Abort();
			pluginThread.Join();
		}
	}
}
