/*
 * Opens one WLAN client session whose callback prints the source and code of each notification. It
 * then runs the calls in the order the library needs: Init first, then interface enumeration,
 * hosted network setup, start, status, stop and status again. Each result is printed as a boolean.
 * The using block disposes the session after the two security algorithm names are printed.
 */
using System;
using W = NativeWifiLibrary.NativeWifiClass;

// What a hotspot program does with the library: share the connection through the hosted network.
internal static class Program
{
	private static void OnNotification(IntPtr pData, IntPtr pContext)
	{
		W.WlanNotificationSource source = W.GetWlanNotificationSource(pData);
		// Hosted-network and ACM sources have their own code enums, and any other source is
		// decoded as an MSM code. The cast to object lets the conditional expression mix the three
		// enum types.
		object code = source == W.WlanNotificationSource.WlanNotificationSource_hnwk ? W.GetWlanNotificationHNWKCode(pData)
			: source == W.WlanNotificationSource.WlanNotificationSource_acm ? W.GetWlanNotificationACMCode(pData)
			: (object)W.GetWlanNotificationMSMCode(pData);
		Console.WriteLine("notification: {0} {1}", source, code);
	}

	private static void Main()
	{
		using (var wifi = new W(OnNotification))
		{
			Console.WriteLine("Init: {0}", wifi.Init());
			Console.WriteLine("GetNetworkInterfaceList: {0}", wifi.GetNetworkInterfaceList());
			Console.WriteLine("InitHostedNetwork: {0}", wifi.InitHostedNetwork());
			Console.WriteLine("StartHostedNetwork: {0}", wifi.StartHostedNetwork());
			// Status is read once after start and once after stop, so the two printed values show
			// the state change.
			Console.WriteLine("GetHostedNetworkStatus: {0}", wifi.GetHostedNetworkStatus());
			Console.WriteLine("StopHostedNetwork: {0}", wifi.StopHostedNetwork());
			Console.WriteLine("GetHostedNetworkStatus: {0}", wifi.GetHostedNetworkStatus());
			Console.WriteLine("security: {0} {1}", wifi.GetAuthAlgorithmString(W.Dot11AuthAlgorithm.DOT11_AUTH_ALGO_RSNA_PSK),
				wifi.GetCipherAlgorithmString(W.Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_CCMP));
		}
	}
}
