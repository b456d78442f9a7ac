// Stand-in for the Facebook Unity SDK (Facebook.Unity): the SDK's helper that joins permission
// names into one comma-separated text.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class Utilities
	{
		public static string ToCommaSeparateList(this IEnumerable<string> list)
		{
			return list == null ? string.Empty : string.Join(",", list);
		}
	}
}
