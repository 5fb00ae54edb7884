/*
 * Wraps a native Wi-Fi wrapper object whose pointer is created in the constructor together with a
 * function pointer to the managed notification callback. Each instance operation checks that
 * pointer and either returns false or forwards to the matching NativeMethods call and returns its
 * result. The static decoders work on the raw pointer a notification hands over: they read it as
 * an _L2_NOTIFICATION_DATA and pull fields or fixed-offset values out of it or out of its pData.
 * The string helpers turn the 802.11 enums into short labels, and Dispose frees the native object
 * once and clears the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeWifiLibrary
{
    public class NativeWifiClass : IDisposable
    {
        /// <summary>
        /// Numbered so a native value can be cast straight to this enum; WPA_NONE (5), the IHV pair
        /// and any unlisted value cast cleanly but fall to the default branch of
        /// GetAuthAlgorithmString.
        /// </summary>
        public enum Dot11AuthAlgorithm
        {
            DOT11_AUTH_ALGO_IHV_END = 9,
            DOT11_AUTH_ALGO_IHV_START = 8,
            DOT11_AUTH_ALGO_RSNA_PSK = 7,
            DOT11_AUTH_ALGO_RSNA = 6,
            DOT11_AUTH_ALGO_WPA_NONE = 5,
            DOT11_AUTH_ALGO_WPA_PSK = 4,
            DOT11_AUTH_ALGO_WPA = 3,
            DOT11_AUTH_ALGO_80211_SHARED_KEY = 2,
            DOT11_AUTH_ALGO_80211_OPEN = 1
        }

        public enum Dot11BssType
        {
            dot11_BSS_type_any = 3,
            dot11_BSS_type_independent = 2,
            dot11_BSS_type_infrastructure = 1
        }

        public enum Dot11CipherAlgorithm
        {
            DOT11_CIPHER_ALGO_IHV_END = 0x103,
            DOT11_CIPHER_ALGO_IHV_START = 0x102,
            DOT11_CIPHER_ALGO_WEP = 0x101,
            /// <summary>
            /// RSN_USE_GROUP and WPA_USE_GROUP share 0x100, so they are one value;
            /// GetCipherAlgorithmString has no case for it and returns "none".
            /// </summary>
            DOT11_CIPHER_ALGO_RSN_USE_GROUP = 0x100,
            DOT11_CIPHER_ALGO_WPA_USE_GROUP = 0x100,
            DOT11_CIPHER_ALGO_WEP104 = 5,
            DOT11_CIPHER_ALGO_CCMP = 4,
            DOT11_CIPHER_ALGO_TKIP = 2,
            DOT11_CIPHER_ALGO_WEP40 = 1,
            DOT11_CIPHER_ALGO_NONE = 0
        }

        public enum Dot11PHYType
        {
            /// <summary>
            /// IHV_start is int.MinValue and IHV_end is -1, so every negative value lies in that
            /// range; any and unknown are both 0 and compare equal.
            /// </summary>
            dot11_phy_type_IHV_end = -1,
            dot11_phy_type_IHV_start = -2147483648,
            dot11_phy_type_ht = 7,
            dot11_phy_type_erp = 6,
            dot11_phy_type_hrdsss = 5,
            dot11_phy_type_ofdm = 4,
            dot11_phy_type_irbaseband = 3,
            dot11_phy_type_dsss = 2,
            dot11_phy_type_fhss = 1,
            dot11_phy_type_any = 0,
            dot11_phy_type_unknown = 0
        }

        public enum WlanConnectionMode
        {
            wlan_connection_mode_invalid = 5,
            wlan_connection_mode_auto = 4,
            wlan_connection_mode_discovery_unsecure = 3,
            wlan_connection_mode_discovery_secure = 2,
            wlan_connection_mode_temporary_profile = 1,
            wlan_connection_mode_profile = 0
        }

        public enum WlanHostedNetworkState
        {
            wlan_hosted_network_active = 2,
            wlan_hosted_network_idle = 1,
            wlan_hosted_network_unavailable = 0
        }

        public enum WlanInterfaceState
        {
            wlan_interface_state_authenticating = 7,
            wlan_interface_state_discovering = 6,
            wlan_interface_state_associating = 5,
            wlan_interface_state_disconnected = 4,
            wlan_interface_state_disconnecting = 3,
            wlan_interface_state_ad_hoc_network_formed = 2,
            wlan_interface_state_connected = 1,
            wlan_interface_state_not_ready = 0
        }

        public enum WlanNotificationACMCode
        {
            wlan_notification_acm_end = 0x17,
            wlan_notification_acm_adhoc_network_state_change = 0x16,
            wlan_notification_acm_disconnected = 0x15,
            wlan_notification_acm_disconnecting = 20,
            wlan_notification_acm_network_available = 0x13,
            wlan_notification_acm_network_not_available = 0x12,
            wlan_notification_acm_profiles_exhausted = 0x11,
            wlan_notification_acm_profile_name_change = 0x10,
            wlan_notification_acm_profile_change = 15,
            wlan_notification_acm_interface_removal = 14,
            wlan_notification_acm_interface_arrival = 13,
            wlan_notification_acm_filter_list_change = 12,
            wlan_notification_acm_connection_attempt_fail = 11,
            wlan_notification_acm_connection_complete = 10,
            wlan_notification_acm_connection_start = 9,
            wlan_notification_acm_scan_fail = 8,
            wlan_notification_acm_scan_complete = 7,
            wlan_notification_acm_power_setting_change = 6,
            wlan_notification_acm_bss_type_change = 5,
            wlan_notification_acm_background_scan_disabled = 4,
            wlan_notification_acm_background_scan_enabled = 3,
            wlan_notification_acm_autoconf_disabled = 2,
            wlan_notification_acm_autoconf_enabled = 1,
            wlan_notification_acm_start = 0
        }

        /// <summary>
        /// Signature of the callback whose function pointer the constructor gives to
        /// NativeMethods.NewWrapper; the static decoders below each take a single IntPtr and read
        /// it as an _L2_NOTIFICATION_DATA.
        /// </summary>
        public delegate void WlanNotificationCallback(IntPtr pData, IntPtr pContext);

        /// <summary>
        /// These codes start at 4096, clear of the ACM (0 to 0x17) and MSM (0 to 15) ranges, though
        /// those two ranges overlap each other.
        /// </summary>
        public enum WlanNotificationHNWKCode
        {
            wlan_hosted_network_radio_state_change = 4098,
            wlan_hosted_network_peer_state_change = 4097,
            wlan_hosted_network_state_change = 4096
        }

        public enum WlanNotificationMSMCode
        {
            wlan_notification_msm_end = 15,
            wlan_notification_msm_adapter_operation_mode_change = 14,
            wlan_notification_msm_adapter_removal = 13,
            wlan_notification_msm_peer_leave = 12,
            wlan_notification_msm_peer_join = 11,
            wlan_notification_msm_disconnected = 10,
            wlan_notification_msm_disassociating = 9,
            wlan_notification_msm_signal_quality_change = 8,
            wlan_notification_msm_radio_state_change = 7,
            wlan_notification_msm_roaming_end = 6,
            wlan_notification_msm_roaming_start = 5,
            wlan_notification_msm_connected = 4,
            wlan_notification_msm_authenticating = 3,
            wlan_notification_msm_associated = 2,
            wlan_notification_msm_associating = 1,
            wlan_notification_msm_start = 0
        }

        /// <summary>
        /// acm, msm and hnwk are single bits (8, 0x10, 0x80) inside the 0xffff mask, so a source
        /// value can be tested with == or a bitwise AND.
        /// </summary>
        public enum WlanNotificationSource
        {
            WlanNotificationSource_all = 0xffff,
            WlanNotificationSource_hnwk = 0x80,
            WlanNotificationSource_msm = 0x10,
            WlanNotificationSource_acm = 8,
            WlanNotificationSource_none = 0
        }

        /// <summary>
        /// Only Success (0) has a name; any other reason code read by the decoders still casts into
        /// this enum, but as an unnamed value, so test it against Success.
        /// </summary>
        public enum WlanReasonCode
        {
            WlanReasonCode_Success = 0,
        }

        /// <summary>
        /// Null means no native wrapper exists, because creation returned null or ReleaseNative
        /// already ran; every instance forwarder checks it through IsAvailable before touching
        /// native code.
        /// </summary>
        unsafe protected CNativeWifiWrapper* m_pNativeWifi;

        private readonly WlanNotificationCallback m_callback; // kept alive for the native side as long as this object

        public unsafe NativeWifiClass(WlanNotificationCallback callback)
        {
            // GetFunctionPointerForDelegate does not root the delegate by itself, so this field
            // must be set before the pointer is handed out.
            m_callback = callback;
            // If NewWrapper returns null, the object is still built, but Init and every other
            // forwarder return false.
            m_pNativeWifi = NativeMethods.NewWrapper(Marshal.GetFunctionPointerForDelegate(callback));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool IsAvailable()
        {
            return m_pNativeWifi != null;
        }

        private unsafe void ReleaseNative() //destructor
        {
            // Clearing the pointer after DestroyWrapper turns a second call into a no-op, and
            // later forwarders return false rather than touching the destroyed object.
            if (m_pNativeWifi != null)
            {
                NativeMethods.DestroyWrapper(m_pNativeWifi, 1u);
                m_pNativeWifi = null;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Init()
        {
            bool result;
            // With no native wrapper, false is returned without any native call; otherwise the
            // native Init result is passed through.
            if (!IsAvailable())
                result = false;
            else
                result = NativeMethods.Init(m_pNativeWifi);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetNetworkInterfaceList()
        {
            if (!IsAvailable())
                return false;
            else
                return NativeMethods.GetNetworkInterfaceList(m_pNativeWifi);
        }

        /// <summary>
        /// Worked cases: WEP40 (1), WEP104 (5) and WEP (0x101) all give "WEP"; CCMP (4) gives
        /// "AES"; TKIP (2) gives "TKIP"; NONE, 0x100 and any unlisted value give "none".
        /// </summary>
        public string GetCipherAlgorithmString(Dot11CipherAlgorithm nCipherAlgorithm)
        {
            string result;
            switch (nCipherAlgorithm)
            {
                case Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_NONE:
                    result = "none";
                    break;
                case Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_WEP40:
                case Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_WEP104:
                case Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_WEP:
                    result = "WEP";
                    break;
                case Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_TKIP:
                    result = "TKIP";
                    break;
                case Dot11CipherAlgorithm.DOT11_CIPHER_ALGO_CCMP:
                    result = "AES";
                    break;
                default:
                    result = "none";
                    break;
            }
            return result;
        }

        /// <summary>
        /// RSNA (6) gives "WPA2" and RSNA_PSK (7) gives "WPA2PSK"; WPA_NONE, both IHV values and
        /// unlisted values give "open", the same label as 80211_OPEN.
        /// </summary>
        public string GetAuthAlgorithmString(Dot11AuthAlgorithm nAuthAlgorithm)
        {
            string result;
            switch (nAuthAlgorithm)
            {
                case Dot11AuthAlgorithm.DOT11_AUTH_ALGO_80211_OPEN:
                    result = "open";
                    break;
                case Dot11AuthAlgorithm.DOT11_AUTH_ALGO_80211_SHARED_KEY:
                    result = "shared";
                    break;
                case Dot11AuthAlgorithm.DOT11_AUTH_ALGO_WPA:
                    result = "WPA";
                    break;
                case Dot11AuthAlgorithm.DOT11_AUTH_ALGO_WPA_PSK:
                    result = "WPAPSK";
                    break;
                case Dot11AuthAlgorithm.DOT11_AUTH_ALGO_RSNA:
                    result = "WPA2";
                    break;
                case Dot11AuthAlgorithm.DOT11_AUTH_ALGO_RSNA_PSK:
                    result = "WPA2PSK";
                    break;
                default:
                    result = "open";
                    break;
            }
            return result;
        }

        public string GetBssTypeString(Dot11BssType nBssType)
        {
            string result;
            // Only infrastructure (1) gives "ESS"; independent (2), any (3) and every other value
            // give "IBSS".
            if (nBssType == Dot11BssType.dot11_BSS_type_infrastructure)
                result = "ESS";
            else
                result = "IBSS";
            return result;
        }

        /// <summary>
        /// The ACM, MSM and HNWK getters all read the same NotificationCode field, so check this
        /// source first to know which of those enums the code belongs to.
        /// </summary>
        public unsafe static WlanNotificationSource GetWlanNotificationSource(IntPtr pWlanNotificationData)
        {
            _L2_NOTIFICATION_DATA* ptr = (_L2_NOTIFICATION_DATA*)((void*)pWlanNotificationData);
            WlanNotificationSource result = (WlanNotificationSource)ptr->NotificationSource;
            return result;
        }

        public unsafe static WlanNotificationACMCode GetWlanNotificationACMCode(IntPtr pWlanNotificationData)
        {
            _L2_NOTIFICATION_DATA* ptr = (_L2_NOTIFICATION_DATA*)((void*)pWlanNotificationData);
            WlanNotificationACMCode result = (WlanNotificationACMCode)ptr->NotificationCode;
            return result;
        }

        /// <summary>
        /// Treats the notification's pData as a _WLAN_CONNECTION_NOTIFICATION_DATA and reads a
        /// 32-bit value at byte offset 560; call it only when pData points to that structure,
        /// because nothing here checks the source or code.
        /// </summary>
        public unsafe static WlanReasonCode GetWlanNotificationReasonCode(IntPtr pWlanNotificationData)
        {
            _WLAN_CONNECTION_NOTIFICATION_DATA* ptr;
            _L2_NOTIFICATION_DATA* ptr2 = (_L2_NOTIFICATION_DATA*)((void*)pWlanNotificationData);
            ptr = (_WLAN_CONNECTION_NOTIFICATION_DATA*)ptr2->pData;
            WlanReasonCode result = (WlanReasonCode)(*(int*)((byte*)ptr + 560));
            return result;
        }

        public unsafe static WlanNotificationHNWKCode GetWlanNotificationHNWKCode(IntPtr pWlanNotificationData)
        {
            _L2_NOTIFICATION_DATA* ptr = (_L2_NOTIFICATION_DATA*)((void*)pWlanNotificationData);
            WlanNotificationHNWKCode result = (WlanNotificationHNWKCode)ptr->NotificationCode;
            return result;
        }

        /// <summary>
        /// Reads pData as a hosted-network peer-state structure: the int at byte offset 20 sets
        /// bIsAuthorised (1 gives true, any other value false), and six bytes from offset 12 are
        /// copied into arrMACAddress.
        /// </summary>
        public unsafe static void WlanGetPeerStatusInformation(ref byte[] arrMACAddress, ref bool bIsAuthorised, IntPtr pWlanNotificationData)
        {
            _L2_NOTIFICATION_DATA* ptr = (_L2_NOTIFICATION_DATA*)((void*)pWlanNotificationData);
            _WLAN_HOSTED_NETWORK_DATA_PEER_STATE_CHANGE* ptr2 = (_WLAN_HOSTED_NETWORK_DATA_PEER_STATE_CHANGE*)ptr->pData;
            switch (*(int*)((byte*)ptr2 + 20))
            {
                case 1:
                    bIsAuthorised = true;
                    break;
                default:
                    bIsAuthorised = false;
                    break;
            }
            // Writes indices 0 to 5 directly, so arrMACAddress must already exist with at least
            // six elements; a null or shorter array throws partway through.
            for (int i = 0; i < 6; i++)
            {
                arrMACAddress[i] = *((byte*)ptr2 + 12 + i);
            }
        }

        public unsafe static WlanNotificationMSMCode GetWlanNotificationMSMCode(IntPtr pWlanNotificationData)
        {
            _L2_NOTIFICATION_DATA* ptr = (_L2_NOTIFICATION_DATA*)((void*)pWlanNotificationData);
            WlanNotificationMSMCode result = (WlanNotificationMSMCode)ptr->NotificationCode;
            return result;
        }

        /// <summary>
        /// Same pattern as GetWlanNotificationReasonCode, but pData is read as a
        /// _WLAN_MSM_NOTIFICATION_DATA and the 32-bit value comes from byte offset 576.
        /// </summary>
        public unsafe static WlanReasonCode GetWlanNotificationReasonCodeMSM(IntPtr pWlanNotificationData)
        {
            _WLAN_MSM_NOTIFICATION_DATA* ptr;
            _L2_NOTIFICATION_DATA* ptr2 = (_L2_NOTIFICATION_DATA*)((void*)pWlanNotificationData);
            ptr = (_WLAN_MSM_NOTIFICATION_DATA*)ptr2->pData;
            WlanReasonCode result = (WlanReasonCode)(*(int*)((byte*)ptr + 576));
            return result;
        }

        /// <summary>
        /// Each hosted-network call below returns false when the wrapper is missing and otherwise
        /// passes through the native result, and none of them tracks state on the managed side.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool InitHostedNetwork()
        {
            if (!IsAvailable())
                return false;
            else
                return NativeMethods.InitHostedNetwork(m_pNativeWifi);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetHostedNetworkStatus()
        {
            if (!IsAvailable())
                return false;
            else
                return NativeMethods.GetHostedNetworkStatus(m_pNativeWifi);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StartHostedNetwork()
        {
            if (!IsAvailable())
                return false;
            else
                return NativeMethods.StartHostedNetwork(m_pNativeWifi);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StopHostedNetwork()
        {
            if (!IsAvailable())
                return false;
            else
                return NativeMethods.StopHostedNetwork(m_pNativeWifi);
        }

        /// <summary>
        /// The force start and stop variants reach their own native entry points, separate from
        /// StartHostedNetwork and StopHostedNetwork.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StartForceHostedNetwork()
        {
            if (!IsAvailable())
                return false;
            else
                return NativeMethods.StartForceHostedNetwork(m_pNativeWifi);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StopForceHostedNetwork()
        {
            if (!IsAvailable())
                return false;
            else
                return NativeMethods.StopForceHostedNetwork(m_pNativeWifi);
        }

        /// <summary>
        /// The native wrapper is released only when disposing is true; a call with false frees
        /// nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseNative();
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after Dispose(true) keeps any finalization path from
            // running again for an object whose native wrapper is already released.
            GC.SuppressFinalize(this);
        }
    }

}
