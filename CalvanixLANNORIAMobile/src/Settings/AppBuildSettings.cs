using System.Net.NetworkInformation;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
	public class AppBuildSettings
	{
		/// <summary>
		/// The given addresses are the defaults. The environment setting CALVANIX_SERVER_URL, read
		/// once at start, points both at another server, e.g. the stand-in of stubs/MiddleApi.
		/// </summary>
		public static string IdentityBaseUrl { get; } = ServerUrl ?? "https://identity.operator-portal.example";

		public static string MapiBaseUrl { get; } = ServerUrl ?? "https://mapi.operator-portal.example";

		private static string ServerUrl => System.Environment.GetEnvironmentVariable("CALVANIX_SERVER_URL") is { Length: > 0 } url ? url.TrimEnd('/') : null;

		public static bool isUseSert { get; } = true;

		public static string CoverageMapUrl { get; } = "https://backoffice.operator-portal.example/media/map/map.html";

		/// <summary>
		/// Placeholder analytics key that must be replaced for a real build.
		/// </summary>
		public static string YandexAppMetricKey { get; } = "YOUR_APPMETRICA_API_KEY";
	}
}
