using UnityEngine;
using GoogleMobileAds.Api;

public class AdvertisementManager : MonoBehaviour
{
    public static AdvertisementManager instance = null;
    public RewardBasedVideoAd rewardBasedVideoAd;
    public string rewardAdUnitId;

    /// <summary>
    /// Loads the rewarded video ad; when it rewards the player the gift is paid and the next ad loads.
    /// </summary>
    void Awake()
    {
        instance = this;
        rewardBasedVideoAd = RewardBasedVideoAd.Instance;
        rewardBasedVideoAd.OnAdRewarded += HandleRewardBasedVideoRewarded;
        RequestRewardBasedVideo();
    }

    void OnDestroy()
    {
        rewardBasedVideoAd.OnAdRewarded -= HandleRewardBasedVideoRewarded;
    }

    void RequestRewardBasedVideo()
    {
        rewardBasedVideoAd.LoadAd(new AdRequest.Builder().Build(), rewardAdUnitId);
    }

    void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        BroadGame.instance.addMoreCoinFromGift();
        RequestRewardBasedVideo();
    }
}
