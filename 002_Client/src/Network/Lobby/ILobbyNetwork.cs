/*
 * Contract for the lobby backend session: authentication, profile, matchmaking, shop and
 * customization purchases, rewards and analytics. Most requests deliver a typed response through
 * an Action callback. Others, such as UpdateProfile, GetLevelUpReward and SkillPurchaseRequest,
 * take no callback at all. Progress can be observed through separate status enums for the
 * connection, the profile request and matchmaking, and through the argument-less events. A session
 * can be exported with GetAuthData and resumed with ReconnectWithAuthData.
 */
using System;
using Client.Analytics;
using Client.Network.Responses.Lobby;
using Object = UnityEngine.Object;

namespace Client.Network.Lobby {
    public interface ILobbyNetwork {
        /// <summary>
        /// Connection state only; RequestingProfileStatus and MatchMakingStatus each track their
        /// own request.
        /// </summary>
        LobbyNetworkStatus   NetworkStatus          {get;}
        bool IsAuthorized {get; }
        RequestingProfileStatus RequestingProfileStatus {get;}
        MatchMakingStatus    MatchMakingStatus      {get;}
        MatchInfo            MatchInfo              {get;}

        Profile              LocalProfile           {get;}
        string[]             GeneralNewsfeed        {get;}

        Client.Lobby.MatchResultInfo MatchResultInfo {get; }

        Client.Lobby.VirtualGoodsInfo VirtualGoodsInfo {get; }

        Client.Lobby.CharLevel.LevelsInfo LevelsInfo { get; }

        int SessionNum { get; }
        int PlayedMatchCount { get; }
        int MatchInCurrentSessionCount { get; }

        void EnableProxyMode();
        /// <summary>
        /// Returns the current user id and access token through out parameters, the pair
        /// ReconnectWithAuthData takes back.
        /// </summary>
        void GetAuthData(out string userId, out string accessToken);
        void ReconnectWithAuthData(string userId, string accessToken);

        void ResetMatchMakingStatus();

        /// <summary>
        /// Four login routes, each answering with a LoginResponse: guest, name and password, VK
        /// access token, or Google Play auth code.
        /// </summary>
        void LoginGuest(Action<LoginResponse>               callback);
        void Login(string name, string password, Action<LoginResponse> callback);
        void LoginVk(string vkAccessToken, Action<LoginResponse> callback);
        void LoginGooglePlay(string authCode, Action<LoginResponse> callback);

        void GiveAdvertisementReward(Client.Lobby.RewardInfo rewardInfo);
        void Logout();
        void UpdateProfile();
        void UpdateWeeklyEventInfo();
        void StartMatchMaking(string matchType);
        void CancelMatchMaking();

        /// <summary>
        /// The same three analytics calls as IGameNetwork: one event, or a key-value dictionary of
        /// user data to set or to increment.
        /// </summary>
        void SendAnalyticsEvent(AnalyticsData gameEvent);
        void SetAnalyticsUserData(System.Collections.Generic.Dictionary<string, object> data);
        void IncAnalyticsUserData(System.Collections.Generic.Dictionary<string, object> data);

        /// <summary>
        /// Progression start and end take a location and parameters; AnalyticProgressionStarted
        /// exposes the started state.
        /// </summary>
        void StartAnalyticProgression(Client.Analytics.ProgressionLocation location, Client.Analytics.ProgressionEventParams progressionParams);
        void EndAnalyticProgression(Client.Analytics.ProgressionLocation location, Client.Analytics.ProgressionEventParams progressionParams);
        void SendInAppPurchaseAnalytic(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency);
        void SendRealPaymentAnalytic(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode);

        bool AnalyticProgressionStarted {get;}

        /// <summary>
        /// Links a VK or Google Play account; LinkAccountMode chooses among DontReplaceOther,
        /// ReplaceOther and UseOther.
        /// </summary>
        void LinkVkAccountRequest(string vkAccessToken, LinkAccountMode linkAccountMode, Action<LinkAccountResponse> callback);
        void LinkGooglePlayAccountRequest(string authCode, LinkAccountMode linkAccountMode, Action<LinkAccountResponse> callback);

        void PlayerStatsRequest(Action<PlayerStatsResponse> callback);
        void WeeklyEventSignUpRequest(Action<WeeklyEventSignUpResponse> callback);
        void GetWeeklyEventRewardRequest(Action<GetWeeklyEventRewardResponse> callback);

        void SelectCharacterTypeRequest(Client.Game.CharacterType characterType, Action<SelectCharacterTypeResponse> callback);
        void OpenChestRequest(int slot, bool forcibly, Action<OpenChestResponse> callback);
        void SetSkillSlot(Skills.Skill skill, int slotIndex, Action<SkillResponse> callback);

        /// <summary>
        /// Fetches the virtual goods of one category as an array passed to the callback;
        /// BuyVirtualGood buys one by its code.
        /// </summary>
        void GetVirtualGoods(string category, Action<VirtualGood[]> callback);
        void BuyVirtualGood(string code, Action<BuyVirtualGoodResponse> callback);
        /// <summary>
        /// Takes the skill and its target slot index but no callback.
        /// </summary>
        void SkillPurchaseRequest(Skills.Skill skill, int targetSlot);

        void SetCharCustomizationItem(Client.Game.CharacterType characterType, Client.Lobby.CharCustomization.ItemData item, Action<SetCharCustomizationItemResponse> callback);
        void GetLevelUpReward(int level);
        void BuyCharCustomizationItem(string code, Action<BuyVirtualGoodResponse> callback);

        bool       IsRatingAccessed { get; }
        bool       IsWeeklyEventAccessed { get; }

        /// <summary>
        /// Sends a signed purchase payload with its signature and an int compensation, answering
        /// through a typed response callback.
        /// </summary>
        void ReceiveGoogleProductRequest(string signature, string signedData, int compensation, Action<ReceiveGoogleProductResponse> callback);
   
        /// <summary>
        /// These events carry no arguments, so handlers must read the related properties
        /// themselves.
        /// </summary>
        event Action OnWeeklyEventInfoUpdate;
        event Action OnChestSlotsUpdated;
        event Action OnMatchResultReceived;
        event Action OnCharactersInfoUpdated;
        event Action OnRatingSystemInfoUpdated;

        bool ProfileReceived {get;}

        /// <summary>
        /// Purchase call with no callback; GameSparksVirtualGoodBuyInprogress exposes whether such
        /// a purchase is pending.
        /// </summary>
        void BuyGameSparksVirtualGood(string shortCode, string currency);
        bool GameSparksVirtualGoodBuyInprogress { get; }

        DateTime PlayerCreationTime { get; }
    }

    /// <summary>
    /// Int-backed linking modes: 0 DontReplaceOther, 1 ReplaceOther, 2 UseOther.
    /// </summary>
    public enum LinkAccountMode : int {
        DontReplaceOther,
        ReplaceOther,
        UseOther
    }

    /// <summary>
    /// Explicit int values from 0 to 2 let an int code be cast directly, for example 2 to
    /// StartArmor.
    /// </summary>
    public enum PassiveAbilityType : int {
        MaxHP = 0,
        MaxAP = 1,
        StartArmor = 2
    }
}
