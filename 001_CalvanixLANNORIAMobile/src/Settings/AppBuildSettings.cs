using System.Net.NetworkInformation;

namespace Calvanix.LANNORIA.Mobile.Settings
{
	public class AppBuildSettings
	{
		/// <summary>
		/// Base addresses are fixed at build time. Changing the backend means rebuilding.
		/// </summary>
		public static string IdentityBaseUrl { get; } = "https://identity.operator-portal.example";

		public static string MapiBaseUrl { get; } = "https://mapi.operator-portal.example";

		public static bool isUseSert { get; } = true;

		public static string CoverageMapUrl { get; } = "https://backoffice.operator-portal.example/media/map/map.html";

		/// <summary>
		/// Placeholder analytics key that must be replaced for a real build.
		/// </summary>
		public static string YandexAppMetricKey { get; } = "YOUR_APPMETRICA_API_KEY";
	}
}
