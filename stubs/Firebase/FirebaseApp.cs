// Stand-in for the Firebase Unity SDK (Firebase): the dependency check. Everything Firebase needs is
// always there, so the check answers Available and the fix is already done.
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available
	}

	public static class FirebaseApp
	{
		public static DependencyStatus CheckDependencies()
		{
			return DependencyStatus.Available;
		}

		public static Task<DependencyStatus> FixDependenciesAsync()
		{
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
