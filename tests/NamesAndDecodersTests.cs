/*
 * Checks the session's names for cipher, authentication and BSS type values, and the static
 * decoders that read a notification through a raw pointer. Decode builds the notification header
 * in a pinned managed buffer and points pData at a payload. WithInt builds each payload with the
 * struct's size and one int at the offset the decoder is expected to read.
 */
using System;
using Xunit;
using W = NativeWifiLibrary.NativeWifiClass;

public class NamesAndDecodersTests
{
	/// <summary>
	/// WEP104 is named just "WEP", and RSN_USE_GROUP falls back to "none".
	/// </summary>
	[Theory]
	[InlineData(W.Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_NONE, "none")]
	[InlineData(W.Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_WEP104, "WEP")]
	[InlineData(W.Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_TKIP, "TKIP")]
	[InlineData(W.Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_CCMP, "AES")]
	[InlineData(W.Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_RSN_USE_GROUP, "none")]
	public void NamesCipherAlgorithms(W.Dot11CipherAlgorithm algorithm, string name)
	{
		using (var wifi = new W((d, c) => { }))
			Assert.Equal(name, wifi.GetCipherAlgorithmString(algorithm));
	}

	/// <summary>
	/// WPA_NONE is expected to be named "open", the same as 80211_OPEN.
	/// </summary>
	[Theory]
	[InlineData(W.Dot11AuthAlgorithm.DOT11_AUTH_ALGO_80211_OPEN, "open")]
	[InlineData(W.Dot11AuthAlgorithm.DOT11_AUTH_ALGO_80211_SHARED_KEY, "shared")]
	[InlineData(W.Dot11AuthAlgorithm.DOT11_AUTH_ALGO_WPA, "WPA")]
	[InlineData(W.Dot11AuthAlgorithm.DOT11_AUTH_ALGO_WPA_PSK, "WPAPSK")]
	[InlineData(W.Dot11AuthAlgorithm.DOT11_AUTH_ALGO_RSNA, "WPA2")]
	[InlineData(W.Dot11AuthAlgorithm.DOT11_AUTH_ALGO_RSNA_PSK, "WPA2PSK")]
	[InlineData(W.Dot11AuthAlgorithm.DOT11_AUTH_ALGO_WPA_NONE, "open")]
	public void NamesAuthAlgorithms(W.Dot11AuthAlgorithm algorithm, string name)
	{
		using (var wifi = new W((d, c) => { }))
			Assert.Equal(name, wifi.GetAuthAlgorithmString(algorithm));
	}

	[Theory]
	[InlineData(W.Dot11BssType.dot11_BSS_type_infrastructure, "ESS")]
	[InlineData(W.Dot11BssType.dot11_BSS_type_independent, "IBSS")]
	public void NamesBssTypes(W.Dot11BssType type, string name)
	{
		using (var wifi = new W((d, c) => { }))
			Assert.Equal(name, wifi.GetBssTypeString(type));
	}

	// Lays out an L2_NOTIFICATION_DATA as 64-bit Windows does, with pData (at 32) pointing to data, and decodes it.
	private static unsafe T Decode<T>(int source, int code, byte[] data, Func<IntPtr, T> decoder)
	{
		// 40 bytes is the 64-bit header: 24 bytes of fields, 4 bytes of padding, then the 8-byte
		// pData. Guid and dwDataSize stay zero.
		var notification = new byte[40];
		// Fixed on an empty array yields a null pointer, so pData is null when no payload is
		// given. Decoders that read only the header still work in that case.
		fixed (byte* pData = data)
		fixed (byte* p = notification)
		{
			*(int*)p = source;
			*(int*)(p + 4) = code;
			*(byte**)(p + 32) = pData;
			// Both buffers are pinned only inside this block, so the decoder must finish with the
			// pointer before it returns.
			return decoder((IntPtr)p);
		}
	}

	private static byte[] WithInt(int size, int offset, int value)
	{
		var data = new byte[size];
		// The int's bytes are copied in machine byte order, which matches how the decoders read
		// them.
		BitConverter.GetBytes(value).CopyTo(data, offset);
		return data;
	}

	[Fact]
	public void DecodesSourceAndCode()
	{
		// Each case pairs raw source and code values with the enum member that the decoder must
		// return. The payload is empty, so only offsets 0 and 4 are read.
		Assert.Equal(W.WlanNotificationSource.WlanNotificationSource_hnwk, Decode(0x80, 4097, new byte[0], W.GetWlanNotificationSource));
		Assert.Equal(W.WlanNotificationHNWKCode.wlan_hosted_network_peer_state_change, Decode(0x80, 4097, new byte[0], W.GetWlanNotificationHNWKCode));
		Assert.Equal(W.WlanNotificationACMCode.wlan_notification_acm_disconnected, Decode(8, 0x15, new byte[0], W.GetWlanNotificationACMCode));
		Assert.Equal(W.WlanNotificationMSMCode.wlan_notification_msm_peer_join, Decode(0x10, 11, new byte[0], W.GetWlanNotificationMSMCode));
	}

	[Fact]
	public void DecodesReasonCodesThroughPData()
	{
		// The payload sizes match the struct sizes. The MSM reason code at 576 fills the last 4
		// bytes of its 580-byte payload.
		Assert.Equal((W.WlanReasonCode)0x50005, Decode(8, 0x15, WithInt(568, 560, 0x50005), W.GetWlanNotificationReasonCode));
		Assert.Equal((W.WlanReasonCode)0x28005, Decode(0x10, 10, WithInt(580, 576, 0x28005), W.GetWlanNotificationReasonCodeMSM));
	}

	[Theory]
	[InlineData(1, true)]
	[InlineData(0, false)]
	public void DecodesPeerStateThroughPData(int authState, bool authorised)
	{
		byte[] data = WithInt(28, 20, authState);
		new byte[] { 0x02, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }.CopyTo(data, 12);
		var mac = new byte[6];
		// Starts at the opposite of the expected value, so the assertion proves that the decoder
		// wrote it.
		bool isAuthorised = !authorised;
		// The lambda returns 0 only to fit Func<IntPtr, T>. The results come back through the ref
		// arguments.
		Decode(0x80, 4097, data, p => { W.WlanGetPeerStatusInformation(ref mac, ref isAuthorised, p); return 0; });
		Assert.Equal(new byte[] { 0x02, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }, mac);
		Assert.Equal(authorised, isAuthorised);
	}
}
