/*
 * Declares the settings records for hot-update SDKs and the manager type built over them. Each
 * concrete record passes its own HotUpdateSDKEnum value to the base, starts inactive, and fixes in
 * its constructor the platforms and the obtain method it applies to. One record also carries
 * channel ids, a version string and an application type. HotUpdateManager adds no members of its
 * own beyond specialising BaseManager with these types.
 */
using UnityEngine;
using System;
using MiniJSON;

namespace PELTARO
{
    /// <summary>
    /// 熱更新SDK資訊
    /// </summary>
    [Serializable]
    public class HotUpdateSDKInfo : BaseSDKInfo<HotUpdateSDKEnum>
    {
        /// <summary>
        /// 首次熱更新SDK資訊建立
        /// </summary>
        /// <param name="sdkenum"></param>
        /// <param name="active"></param>
        public HotUpdateSDKInfo(HotUpdateSDKEnum sdkenum, bool active = false) : base(sdkenum, active)
        {
        }
    }

    /// <summary>
    /// 虛設之熱更新SDK資訊
    /// </summary>
    [Serializable]
    public class DummyHotUpdateSDKInfo : HotUpdateSDKInfo
    {
        /// <summary>
        /// 因不需任何資料，故免
        /// </summary>
        public DummyHotUpdateSDKInfo() : base(HotUpdateSDKEnum.DummyHotUpdateSDKInfo,false)
        {
            // The two platform flags are ORed into one int mask.
            AvailablePlatform = (int)(PlatformType.iOS | PlatformType.Android);
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// 樂變提供之熱更新SDK資訊
    /// </summary>
    [Serializable]
    public class LeBianHotUpdateSDKInfo : HotUpdateSDKInfo
    {
        /// <summary>主控台渠道編號</summary>
        public string MainChId;
        /// <summary>主包渠道編號</summary>
        public string ClientChId;
        /// <summary>主包渠道版號</summary>
        public string LeBianVersion;
        /// <summary>通路應用類型</summary>
        public LeBianApplicationEnum LeBianApplication;

        /// <summary>
        /// 預設樂變熱更新環境
        /// </summary>
        public LeBianHotUpdateSDKInfo():base(HotUpdateSDKEnum.LeBianHotUpdateSDKInfo,false)
        {
            // Only the Android flag is set, unlike the dummy record, which carries both platforms.
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }
    /// <summary>
    /// 更新控制模組
    /// 負責更新下修程式與資源，若需要更應安裝整包APK升級，則由商店(ex. GooglePlay)來負責
    /// </summary>
	[Serializable]
	public class HotUpdateManager : BaseManager<HotUpdateManager, HotUpdateSDKInfo,HotUpdateSDKEnum>
	{
        /// <summary>
        /// 初始化
        /// </summary>
        public HotUpdateManager()
        {
        }

    }
}
