using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Threading;
using RagePluginHook.Bootstrapper;

internal static class PluginBootstrap
{
	private static AppDomain pluginDomain;

	private static Loader loader;

	private static string tempDirectory;

	private static AssemblyName pluginAssemblyName;

	private static string executingAssemblyName;

	public static AppDomain PluginDomain
	{
		get
		{
			return pluginDomain;
		}
		private set
		{
			pluginDomain = value;
		}
	}

	static PluginBootstrap()
	{
		AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
		AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
		executingAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
	}

	[HandleProcessCorruptedStateExceptions]
	public static void CreatePluginDomain()
	{
		// Only one plugin domain may exist at a time.
		if (PluginDomain != null)
		{
			throw new InvalidOperationException(Module.y<string>(567152412u));
		}
		string pluginPath = ExtractPluginAssembly();
		AssemblyName assemblyName;
		if (pluginAssemblyName == null)
		{
			try
			{
				assemblyName = AssemblyName.GetAssemblyName(pluginPath);
				pluginAssemblyName = assemblyName;
			}
			catch (Exception)
			{
				throw new ArgumentException(Module.w<string>(3483776693u), Module.z<string>(4083708029u));
			}
		}
		else
		{
			assemblyName = pluginAssemblyName;
			// On later loads the first name is reused, with CodeBase pointed at the new copy,
			// because each extraction goes to a fresh folder.
			assemblyName.CodeBase = new Uri(pluginPath).AbsoluteUri;
		}
		AppDomainSetup appDomainSetup = new AppDomainSetup();
		appDomainSetup.ApplicationBase = Environment.CurrentDirectory;
		appDomainSetup.PrivateBinPath = Path.GetDirectoryName(pluginPath);
		appDomainSetup.PrivateBinPathProbe = string.Empty;
		AppDomain appDomain = AppDomain.CreateDomain(assemblyName.Name + Module.z<string>(2655353279u), null, appDomainSetup, new PermissionSet(PermissionState.Unrestricted), Array.Empty<StrongName>());
		PluginDomain = appDomain;
		appDomain.InitializeLifetimeService();
		string location = Assembly.GetExecutingAssembly().Location;
		(loader = (Loader)appDomain.CreateInstanceFromAndUnwrap(location, typeof(Loader).FullName)).Initialize(PluginOptions.ec, pluginPath, assemblyName);
	}

	private static string ExtractPluginAssembly()
	{
		string path = Path.GetTempPath();
		// Two random names without extensions are joined, e.g. "abc12def" and "ghi34jkl" give
		// "abc12defghi34jkl".
		string directoryName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
		path = Path.Combine(path, directoryName);
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		tempDirectory = path;
		path = Path.Combine(path, Module.z<string>(2228833723u));
		byte[] assemblyBytes;
		byte[] symbolBytes;
		ReadEmbeddedAssembly(out assemblyBytes, out symbolBytes);
		// With no embedded copy, the plugin is copied from the working folder, along with its
		// symbol file when present.
		if (assemblyBytes == null)
		{
			File.Copy(Path.Combine(Environment.CurrentDirectory, Module.aa<string>(2318618398u)), path, overwrite: true);
			string symbolPath = Path.Combine(Environment.CurrentDirectory, Module.z<string>(1048462010u));
			if (File.Exists(symbolPath))
			{
				File.Copy(symbolPath, Path.ChangeExtension(path, Module.y<string>(1647628427u)), overwrite: true);
			}
			return path;
		}
		File.WriteAllBytes(path, assemblyBytes);
		if (symbolBytes != null)
		{
			File.WriteAllBytes(Path.ChangeExtension(path, Module.x<string>(2121108170u)), symbolBytes);
		}
		return path;
	}

	private static void ReadEmbeddedAssembly(out byte[] assemblyBytes, out byte[] symbolBytes)
	{
		assemblyBytes = null;
		symbolBytes = null;
		using (Stream stream = typeof(PluginBootstrap).Assembly.GetManifestResourceStream(Module.w<string>(2621411826u)))
		{
			if (stream != null)
			{
				assemblyBytes = new byte[stream.Length];
				stream.Read(assemblyBytes, 0, assemblyBytes.Length);
			}
		}
		using (Stream stream = typeof(PluginBootstrap).Assembly.GetManifestResourceStream(Path.ChangeExtension(Module.w<string>(2621411826u), Module.x<string>(2121108170u))))
		{
			if (stream != null)
			{
				symbolBytes = new byte[stream.Length];
				stream.Read(symbolBytes, 0, symbolBytes.Length);
			}
		}
	}

	[HandleProcessCorruptedStateExceptions]
	internal static void RestartPlugin()
	{
		if (PluginDomain != null)
		{
			UnloadPluginDomain();
			// Waits half a second after unloading before the new domain is created.
			Thread.Sleep(500);
		}
		CreatePluginDomain();
	}

	[HandleProcessCorruptedStateExceptions]
	internal static void UnloadPluginDomain()
	{
		if (PluginDomain == null)
		{
			throw new InvalidOperationException(Module.aa<string>(4166704415u));
		}
		if (loader != null)
		{
			// Errors from Uninitialize are ignored so the domain is still unloaded.
			try
			{
				loader.Uninitialize();
			}
			catch (Exception)
			{
			}
		}
		try
		{
			AppDomain.Unload(PluginDomain);
			// Cleared only when Unload succeeds; otherwise the error just goes to the console and
			// PluginDomain stays set, so a later CreatePluginDomain call throws.
			PluginDomain = null;
		}
		catch (Exception ex)
		{
			Console.WriteLine(Module.x<string>(1707329516u));
			Console.WriteLine(ex.GetType().FullName + Module.z<string>(621942454u) + ex.Message);
			Console.WriteLine(ex.StackTrace);
			if (ex.InnerException != null)
			{
				Console.WriteLine(Module.y<string>(181231181u) + ex.InnerException.GetType().FullName + Module.y<string>(1317342031u) + ex.InnerException.Message);
				Console.WriteLine(Module.aa<string>(1271807065u) + ex.InnerException.StackTrace);
			}
		}
		try
		{
			if (Directory.Exists(tempDirectory))
			{
				Directory.Delete(tempDirectory, recursive: true);
			}
		}
		catch (Exception)
		{
			// If the folder cannot be deleted now, a background thread keeps retrying so unloading
			// does not block.
			Thread thread = new Thread(new ParameterizedThreadStart(DeleteDirectory));
			thread.IsBackground = true;
			thread.Start(tempDirectory);
		}
	}

	private static void DeleteDirectory(object path)
	{
		DeleteDirectory((string)path);
	}

	private static void DeleteDirectory(string path)
	{
		// Retries every 250 ms with no limit; it stops only once the folder is deleted or no
		// longer exists.
		while (true)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, recursive: true);
				}
				break;
			}
			catch (Exception)
			{
				Thread.Sleep(250);
			}
		}
	}

	private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		Console.WriteLine();
		Console.WriteLine();
		Console.WriteLine();
		Console.WriteLine(Module.x<string>(3433507978u));
	}

	private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
	{
		if (args.Name.Contains(executingAssemblyName))
		{
			return Assembly.GetExecutingAssembly();
		}
		return null;
	}
}
