// Stand-in for Unity's crash reporting service: nothing is reported.
namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string appId, string version, string userId) {}
	}
}
