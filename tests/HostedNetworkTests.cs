/*
 * Sets WLANAPI_ADAPTERS to a semicolon-separated adapter list before each session opens, so every
 * test chooses how many adapters exist. Each notification's source and hosted-network code is
 * recorded in m_notifications. xUnit creates a fresh class instance for each test, so the list
 * starts empty every time.
 */
using System;
using System.Collections.Generic;
using Xunit;
using W = NativeWifiLibrary.NativeWifiClass;

// Runs the jobs through the stand-in for wlanapi.dll (stubs/wlanapi.c), whose state is process-wide:
// these tests share one class so that they never run in parallel.
public class HostedNetworkTests
{
	private readonly List<Tuple<W.WlanNotificationSource, W.WlanNotificationHNWKCode>> m_notifications = new List<Tuple<W.WlanNotificationSource, W.WlanNotificationHNWKCode>>();

	private W Open(string adapters)
	{
		Environment.SetEnvironmentVariable("WLANAPI_ADAPTERS", adapters);
		// Every notification is decoded as a hosted-network code, whatever its source.
		var wifi = new W((pData, pContext) => m_notifications.Add(Tuple.Create(W.GetWlanNotificationSource(pData), W.GetWlanNotificationHNWKCode(pData))));
		// Init is asserted, so every test starts from an open, registered session.
		Assert.True(wifi.Init());
		return wifi;
	}

	[Fact]
	public void EveryCallFailsAfterDisposeAndTheSessionIsClosed()
	{
		W wifi = Open("adapter");
		wifi.Dispose();
		Assert.False(wifi.Init());
		Assert.False(wifi.GetNetworkInterfaceList());
		Assert.False(wifi.InitHostedNetwork());
		Assert.False(wifi.StartHostedNetwork());
		Assert.False(wifi.GetHostedNetworkStatus());
		// A second session can still start and stop the hosted network after the first one is
		// disposed.
		using (var other = new W((pData, pContext) => { }))
		{
			Assert.True(other.Init() && other.InitHostedNetwork() && other.StartHostedNetwork() && other.StopHostedNetwork());
		}
		// Nothing reached the disposed session's callback, not even while the other session
		// changed the hosted network state.
		Assert.Empty(m_notifications);
	}

	[Theory]
	[InlineData("first adapter;second adapter", true)]
	[InlineData("", false)]
	public void ListsInterfaces(string adapters, bool found)
	{
		// With an empty string there is no adapter, so the list count is 0 and the call returns
		// false.
		using (W wifi = Open(adapters))
			Assert.Equal(found, wifi.GetNetworkInterfaceList());
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void StartsAndStopsTheHostedNetwork(bool force)
	{
		using (W wifi = Open("adapter"))
		{
			Assert.True(wifi.InitHostedNetwork());
			// Cleared after setup, so that only the notifications from start and stop are counted.
			m_notifications.Clear();
			Assert.True(force ? wifi.StartForceHostedNetwork() : wifi.StartHostedNetwork());
			Assert.True(wifi.GetHostedNetworkStatus());
			Assert.Equal(Tuple.Create(W.WlanNotificationSource.WlanNotificationSource_hnwk, W.WlanNotificationHNWKCode.wlan_hosted_network_state_change), Assert.Single(m_notifications));
			Assert.True(force ? wifi.StopForceHostedNetwork() : wifi.StopHostedNetwork());
			Assert.False(wifi.GetHostedNetworkStatus());
			// Stopping adds exactly one more notification to the one that start produced.
			Assert.Equal(2, m_notifications.Count);
		}
	}

	[Fact]
	public void NoHostedNetworkWithoutAnAdapter()
	{
		using (W wifi = Open(""))
		{
			Assert.False(wifi.InitHostedNetwork());
			Assert.False(wifi.StartHostedNetwork());
		}
	}
}
