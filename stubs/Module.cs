// Stand-in for the obfuscator's string lookup, whose data is not in this source: each key is returned as its text.
internal static class Module
{
	internal static T x<T>(uint key)
	{
		return (T)(object)key.ToString();
	}

	internal static T y<T>(uint key)
	{
		return x<T>(key);
	}

	internal static T z<T>(uint key)
	{
		return x<T>(key);
	}

	internal static T w<T>(uint key)
	{
		return x<T>(key);
	}

	internal static T aa<T>(uint key)
	{
		return x<T>(key);
	}
}
