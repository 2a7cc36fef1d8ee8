/*
 * Each sign-in route ends in OnSignedIn, which stores the credentials, counts the session and asks
 * for the account details; OnAccountDetails then fills LocalProfile and raises the update events.
 * Every event or purchase that goes through requests those details again, so the profile is
 * rebuilt after each change. Matchmaking runs as a status machine: StartMatchMaking moves Inactive
 * to InProgress, and from there the match messages, a request error or CancelMatchMaking move it
 * on. The match messages are caught by static listeners that the constructor assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Client.Analytics;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.Lobby.CustomNetworking;
using Client.Network.Lobby.Skills;
using Client.Network.Responses.Lobby;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using AccountDetailsResponse = GameSparks.Api.Responses.AccountDetailsResponse;
using AuthenticationResponse = GameSparks.Api.Responses.AuthenticationResponse;

namespace Client.Network.Lobby {
    /// <summary>
    /// The lobby connection over GameSparks: sign-in, the profile from the account details, and
    /// the game's requests as GameSparks events whose scripts hold the rules. The game's data comes
    /// in the script data: the profile's parts in the account details', each answer's data in its
    /// own, read with JsonUtility. A failed request reaches its callback with the errors as the
    /// response's error. Analytics go out through a ClientAnalytics with the services that
    /// AnalyticsSettings selects.
    /// </summary>
    public class GameSparksLobbyNetwork : ILobbyNetwork {
        /// <summary>
        /// PlayerPrefs key of the generated device id, so guest login sends the same id on every
        /// launch.
        /// </summary>
        private const string DeviceIdKey = "LobbyDeviceId";
        /// <summary>
        /// PlayerPrefs key of the sign-in counter that SessionNum reads.
        /// </summary>
        private const string SessionNumKey = "LobbySessionNum";
        private const string PlayedMatchCountKey = "LobbyPlayedMatchCount";
        private const string GoldCurrency = "Gold";
        private const string SilverCurrency = "Silver";

        /// <summary>
        /// Created with the object; the constructor adds its services and starts it.
        /// </summary>
        private readonly ClientAnalytics analytics = new ClientAnalytics();

        /// <summary>
        /// Set by OnSignedIn and cleared by Logout; IsAuthorized also requires GS.Authenticated.
        /// </summary>
        private bool isAuthorized;
        private string userId;
        private string authToken;
        /// <summary>
        /// Remembered so CancelMatchMaking cancels the same match short code.
        /// </summary>
        private string matchType;
        /// <summary>
        /// Set once a relay is in use, so EnableProxyMode runs only once.
        /// </summary>
        private bool proxyMode;

        public LobbyNetworkStatus NetworkStatus {
            // Read from GS.Available on each access; no status is stored here.
            get { return GS.Available ? LobbyNetworkStatus.Connected : LobbyNetworkStatus.Disconnected; }
        }

        public bool IsAuthorized {
            get { return isAuthorized && GS.Authenticated; }
        }

        public RequestingProfileStatus RequestingProfileStatus {get; private set;}
        public MatchMakingStatus       MatchMakingStatus       {get; private set;}
        public MatchInfo               MatchInfo               {get; private set;}

        public Profile  LocalProfile    {get; private set;}
        public string[] GeneralNewsfeed {get; private set;}

        /// <summary>
        /// Set when the server sends a match result.
        /// </summary>
        public MatchResultInfo  MatchResultInfo  {get; private set;}
        public VirtualGoodsInfo VirtualGoodsInfo {get; private set;}
        public LevelsInfo       LevelsInfo       {get; private set;}

        public int SessionNum {
            // Raised by one on each sign-in and stored across launches; 0 before the first.
            get { return PlayerPrefs.GetInt(SessionNumKey, 0); }
        }

        /// <summary>
        /// Matches that matchmaking found for this player, kept across launches.
        /// </summary>
        public int PlayedMatchCount {
            get { return PlayerPrefs.GetInt(PlayedMatchCountKey, 0); }
        }

        /// <summary>
        /// Set to 0 on each sign-in and raised by OnMatchFound.
        /// </summary>
        public int MatchInCurrentSessionCount {get; private set;}

        public bool ProfileReceived {get; private set;}
        /// <summary>
        /// Set by BuyGameSparksVirtualGood and cleared when that purchase's answer arrives, whether
        /// it succeeded or failed.
        /// </summary>
        public bool GameSparksVirtualGoodBuyInprogress {get; private set;}
        /// <summary>
        /// Stays default(DateTime) until account details carry "created".
        /// </summary>
        public DateTime PlayerCreationTime {get; private set;}

        public bool AnalyticProgressionStarted {
            get { return analytics.ProgressionStarted; }
        }

        public bool IsRatingAccessed {
            // True only while the account holds at least one of the rating access good.
            get { return VirtualGoodsInfo.GetVirtualGoodInfo(RatingSystemInfo.accessItemName).possessionAmount > 0; }
        }

        public bool IsWeeklyEventAccessed {
            get { return VirtualGoodsInfo.GetVirtualGoodInfo(WeeklyEventInfo.accessItemName).possessionAmount > 0; }
        }

        public event Action OnWeeklyEventInfoUpdate;
        public event Action OnChestSlotsUpdated;
        public event Action OnMatchResultReceived;
        public event Action OnCharactersInfoUpdated;
        public event Action OnRatingSystemInfoUpdated;

        public GameSparksLobbyNetwork(AnalyticsSettings analyticsSettings) {
            LocalProfile = new Profile();
            GeneralNewsfeed = new string[0];
            VirtualGoodsInfo = new VirtualGoodsInfo();
            LevelsInfo = new LevelsInfo();

            // Firebase analytics is added only when enabled, while DevToDevAnalytics is added in
            // every case.
            if (analyticsSettings.FirebaseAnalyticsEnabled) {
                analytics.AddClientAnalytics(new FirebaseAnalytics());
            }
            analytics.AddClientAnalytics(new DevToDevAnalytics(analyticsSettings.DevToDevAppId, analyticsSettings.DevToDevSecretKey));
            // Start runs after the services are added, so all of them are started.
            analytics.Start();

            // The listeners are assigned rather than added, so they replace any earlier ones;
            // match messages from then on reach this object.
            MatchFoundMessage.Listener = OnMatchFound;
            MatchNotFoundMessage.Listener = OnMatchNotFound;
        }

        /// <summary>
        /// Called every frame by GameSparksInitializer.
        /// </summary>
        internal void Update() {
            // Lets the analytics services do their per-frame work.
            analytics.Update();
        }

        /// <summary>
        /// Asks the address server (ProxyAddress, which Main points at its proxy) for a relay to
        /// the lobby and connects through it from then on.
        /// </summary>
        public void EnableProxyMode() {
            if (proxyMode) {
                return;
            }
            if (ProxyAddress.addressServerEndPoint == null) {
                Debug.LogWarning("Proxy mode: no address server set");
                return;
            }

            // Asks for a relay to the current service endpoint; a port of 0 means none was given.
            IPEndPoint relay = ProxyAddress.GetTcp(GS.ServiceEndPoint);
            if (relay.Port == 0) {
                Debug.LogWarning("Proxy mode: the address server gave no relay");
                // proxyMode stays false here, so a later call tries again.
                return;
            }

            // GS.Proxy is set from here on, and proxyMode blocks further calls.
            GS.Proxy = relay;
            proxyMode = true;
            Debug.Log("Lobby proxy mode: " + relay);
        }

        public void GetAuthData(out string userId, out string accessToken) {
            userId = this.userId;
            accessToken = authToken;
        }

        public void ReconnectWithAuthData(string userId, string accessToken) {
            GS.Reconnect();
            // On failure nothing is stored and the lobby stays signed out; on success the same
            // steps as a fresh login follow.
            if (!GS.ResumeSession(userId, accessToken)) {
                Debug.LogWarning("Lobby: the session could not be resumed");
                return;
            }
            OnSignedIn(userId, accessToken);
        }

        public void ResetMatchMakingStatus() {
            // A running search is not interrupted; a finished state (found, not found, failed)
            // goes back to Inactive.
            if (MatchMakingStatus != MatchMakingStatus.InProgress) {
                MatchMakingStatus = MatchMakingStatus.Inactive;
            }
        }

        public void LoginGuest(Action<LoginResponse> callback) {
            // The first guest login creates and stores the device id.
            new DeviceAuthenticationRequest().SetDeviceId(DeviceId).Send(response => OnAuthentication(response, callback));
        }

        public void Login(string name, string password, Action<LoginResponse> callback) {
            new AuthenticationRequest().SetUserName(name).SetPassword(password).Send(response => OnAuthentication(response, callback));
        }

        public void LoginVk(string vkAccessToken, Action<LoginResponse> callback) {
            new VkConnectRequest().SetAccessToken(vkAccessToken).Send(response => OnAuthentication(response, callback));
        }

        public void LoginGooglePlay(string authCode, Action<LoginResponse> callback) {
            new GooglePlayConnectRequest().SetCode(authCode).Send(response => OnAuthentication(response, callback));
        }

        public void Logout() {
            // Local state is cleared right away without waiting for the answer, and a failed
            // end-session is only logged.
            new EndSessionRequest().Send(response => {
                if (response.HasErrors) {
                    Debug.LogWarning("Lobby logout: " + response.Errors.JSON);
                }
            });
            // LevelsInfo, GeneralNewsfeed, MatchResultInfo, PlayerCreationTime and
            // MatchInCurrentSessionCount are kept as they are.
            isAuthorized = false;
            userId = null;
            authToken = null;
            LocalProfile = new Profile();
            VirtualGoodsInfo = new VirtualGoodsInfo();
            ProfileReceived = false;
            RequestingProfileStatus = RequestingProfileStatus.Inactive;
            MatchMakingStatus = MatchMakingStatus.Inactive;
            MatchInfo = null;
        }

        /// <summary>
        /// Fills LocalProfile from the account details and raises OnChestSlotsUpdated, and the events
        /// of the parts that the details carry.
        /// </summary>
        public void UpdateProfile() {
            // Stays InProgress until OnAccountDetails sets Success or Failed.
            RequestingProfileStatus = RequestingProfileStatus.InProgress;
            new AccountDetailsRequest().Send(OnAccountDetails);
        }

        public void UpdateWeeklyEventInfo() {
            // The answer's data is not read. The event is raised as soon as the answer comes,
            // while the profile request that SendEvent started may still be pending.
            SendEvent("GetWeeklyEventInfo", null, response => {
                if (!response.HasErrors && OnWeeklyEventInfoUpdate != null) {
                    OnWeeklyEventInfoUpdate();
                }
            });
        }

        public void StartMatchMaking(string matchType) {
            // A second start during a search is ignored.
            if (MatchMakingStatus == MatchMakingStatus.InProgress) {
                return;
            }

            this.matchType = matchType;
            // Cleared so a match from an earlier search cannot be mistaken for this one.
            MatchInfo = null;
            MatchMakingStatus = MatchMakingStatus.InProgress;
            // The rating score, cast to long, is the matchmaking skill; without rating info it is
            // 0.
            long skill = LocalProfile.ratingSystemInfo != null ? (long)LocalProfile.ratingSystemInfo.score : 0;
            Profile profile = LocalProfile;
            // One entry per slot, null for an empty slot: three slots with a skill only in the
            // middle give [null, its code, null].
            Func<SkillSet, string[]> codes = set => Enumerable.Range(0, set.SlotsCount).Select(set.GetSkill)
                .Select(slotSkill => slotSkill != null ? slotSkill.Code : null).ToArray();
            // OnMatchFound reads this back through ParticipantData, whose field names match these
            // keys; numbers go as long.
            var participantData = new GSRequestData(new Dictionary<string, object> {
                { "characterType", (long)profile.curCharacterType },
                { "skin", profile.customizationInfo.GetItem(profile.curCharacterType, ItemType.Skin).name },
                { "parachute", profile.customizationInfo.GetItem(profile.curCharacterType, ItemType.Parachute).name },
                { "level", (long)profile.levelInfo.level },
                { "activeSkillSet", codes(profile.activeSkillSet) },
                { "passiveSkillSet", codes(profile.passiveSkillSet) }
            });
            // Only an error is handled here; a result arrives later through the MatchFound and
            // MatchNotFound listeners.
            new MatchmakingRequest().SetMatchShortCode(matchType).SetSkill(skill).SetParticipantData(participantData).Send(response => {
                if (response.HasErrors) {
                    Debug.LogWarning("Matchmaking failed: " + response.Errors.JSON);
                    MatchMakingStatus = MatchMakingStatus.Failed;
                }
            });
        }

        public void CancelMatchMaking() {
            if (MatchMakingStatus != MatchMakingStatus.InProgress) {
                return;
            }

            // The status becomes Inactive before the server answers, so a MatchFound arriving
            // afterwards is ignored by OnMatchFound even if the cancel fails.
            MatchMakingStatus = MatchMakingStatus.Inactive;
            new MatchmakingRequest().SetMatchShortCode(matchType).SetAction("cancel").Send(response => {
                if (response.HasErrors) {
                    Debug.LogWarning("Matchmaking cancel failed: " + response.Errors.JSON);
                }
            });
        }

        public void SendAnalyticsEvent(AnalyticsData gameEvent) {
            analytics.SendEvent(gameEvent);
        }

        public void SetAnalyticsUserData(Dictionary<string, object> data) {
            analytics.SetUserData(data);
        }

        public void IncAnalyticsUserData(Dictionary<string, object> data) {
            analytics.IncUserDataVal(data);
        }

        public void StartAnalyticProgression(ProgressionLocation location, ProgressionEventParams progressionParams) {
            analytics.StartProgression(location, progressionParams);
        }

        public void EndAnalyticProgression(ProgressionLocation location, ProgressionEventParams progressionParams) {
            analytics.EndProgression(location, progressionParams);
        }

        public void SendInAppPurchaseAnalytic(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency) {
            analytics.InAppPurchase(purchaseId, purchaseType, purchaseAmount, purchasePrice, purchaseCurrency);
        }

        public void SendRealPaymentAnalytic(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode) {
            analytics.RealPayment(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode);
        }

        public void LinkVkAccountRequest(string vkAccessToken, LinkAccountMode linkAccountMode, Action<LinkAccountResponse> callback) {
            LinkAccount(Profile.LinkedAccount.LinkedAccountType.Vk, vkAccessToken, linkAccountMode, callback);
        }

        public void LinkGooglePlayAccountRequest(string authCode, LinkAccountMode linkAccountMode, Action<LinkAccountResponse> callback) {
            LinkAccount(Profile.LinkedAccount.LinkedAccountType.GooglePlay, authCode, linkAccountMode, callback);
        }

        public void PlayerStatsRequest(Action<PlayerStatsResponse> callback) {
            // The answer is read from the event's script data; on failure its error holds the
            // errors' JSON.
            SendEvent("PlayerStats", null, response => Answer(callback, Read<PlayerStatsResponse>(response)));
        }

        public void WeeklyEventSignUpRequest(Action<WeeklyEventSignUpResponse> callback) {
            SendEvent("WeeklyEventSignUp", null, response => Answer(callback, Read<WeeklyEventSignUpResponse>(response)));
        }

        public void GetWeeklyEventRewardRequest(Action<GetWeeklyEventRewardResponse> callback) {
            SendEvent("GetWeeklyEventReward", null, response => Answer(callback, Read<GetWeeklyEventRewardResponse>(response)));
        }

        public void SelectCharacterTypeRequest(Client.Game.CharacterType characterType, Action<SelectCharacterTypeResponse> callback) {
            SendEvent("SelectCharacterType", request => request.SetEventAttribute("characterType", (long)characterType),
                response => Answer(callback, Read<SelectCharacterTypeResponse>(response)));
        }

        public void OpenChestRequest(int slot, bool forcibly, Action<OpenChestResponse> callback) {
            // forcibly is sent as 1 or 0.
            SendEvent("OpenChest", request => request.SetEventAttribute("slot", slot).SetEventAttribute("forcibly", forcibly ? 1 : 0),
                response => {
                    OpenChestResponse answer = Read<OpenChestResponse>(response);
                    // Any error replaces the status read from the data with UnknownError.
                    if (answer.HasError) {
                        answer.status = OpenChestResponse.Status.UnknownError;
                    }
                    Answer(callback, answer);
                });
        }

        public void SetSkillSlot(Skills.Skill skill, int slotIndex, Action<SkillResponse> callback) {
            SendEvent("SetSkillSlot", request => request.SetEventAttribute("skill", skill.Code).SetEventAttribute("slot", slotIndex),
                response => Answer(callback, Read<SkillResponse>(response)));
        }

        /// <summary>
        /// An empty list reaches the callback when the server lists no goods.
        /// </summary>
        public void GetVirtualGoods(string category, Action<VirtualGood[]> callback) {
            // Goods are asked for by the category tag alone.
            new ListVirtualGoodsRequest().SetTags(new List<string> { category }).Send(response => {
                var goods = new List<VirtualGood>();
                if (response.HasErrors) {
                    Debug.LogWarning("Virtual goods of " + category + ": " + response.Errors.JSON);
                } else {
                    foreach (GSData good in response.VirtualGoods) {
                        GSData costs = good.GetGSData("currencyCosts");
                        GSData properties = good.GetGSData("propertySet");
                        goods.Add(new VirtualGood {
                            code = good.GetString("shortCode"),
                            name = good.GetString("name"),
                            description = good.GetString("description"),
                            content = properties != null ? JsonUtility.FromJson<VirtualGood>(properties.JSON).content : new RewardInfo.VirtualGood[0],
                            costGold = costs != null ? costs.GetInt(GoldCurrency) ?? 0 : 0,
                            costSilver = costs != null ? costs.GetInt(SilverCurrency) ?? 0 : 0
                        });
                    }
                }
                // On an error the callback still runs, with an empty array.
                if (callback != null) {
                    callback(goods.ToArray());
                }
            });
        }

        public void BuyVirtualGood(string code, Action<BuyVirtualGoodResponse> callback) {
            // No currency short code is set for this purchase.
            Buy(code, null, callback);
        }

        public void SkillPurchaseRequest(Skills.Skill skill, int targetSlot) {
            // There is no callback; the profile refresh after success is the only result.
            SendEvent("SkillPurchase", request => request.SetEventAttribute("skill", skill.Code).SetEventAttribute("slot", targetSlot), null);
        }

        public void SetCharCustomizationItem(Client.Game.CharacterType characterType, Client.Lobby.CharCustomization.ItemData item, Action<SetCharCustomizationItemResponse> callback) {
            SendEvent("SetCharCustomizationItem",
                request => request.SetEventAttribute("characterType", (long)characterType).SetEventAttribute("itemType", (long)item.type).SetEventAttribute("item", item.name),
                response => Answer(callback, Read<SetCharCustomizationItemResponse>(response)));
        }

        public void GetLevelUpReward(int level) {
            SendEvent("GetLevelUpReward", request => request.SetEventAttribute("level", level), null);
        }

        public void GiveAdvertisementReward(RewardInfo rewardInfo) {
            // The reward goes as one attribute holding its JSON text.
            SendEvent("GiveAdvertisementReward", request => request.SetEventAttribute("reward", JsonUtility.ToJson(rewardInfo)), null);
        }

        public void BuyCharCustomizationItem(string code, Action<BuyVirtualGoodResponse> callback) {
            Buy(code, null, callback);
        }

        public void ReceiveGoogleProductRequest(string signature, string signedData, int compensation, Action<ReceiveGoogleProductResponse> callback) {
            SendEvent("ReceiveGoogleProduct",
                request => request.SetEventAttribute("signature", signature).SetEventAttribute("signedData", signedData).SetEventAttribute("compensation", compensation),
                response => Answer(callback, Read<ReceiveGoogleProductResponse>(response)));
        }

        public void BuyGameSparksVirtualGood(string shortCode, string currency) {
            // Only one such purchase runs at a time; calls while one is pending are ignored.
            if (GameSparksVirtualGoodBuyInprogress) {
                return;
            }

            GameSparksVirtualGoodBuyInprogress = true;
            // The flag is cleared on any answer; the caller gets no callback.
            Buy(shortCode, currency, response => GameSparksVirtualGoodBuyInprogress = false);
        }

        private string DeviceId {
            get {
                // An empty stored value means no id yet; a new GUID in "N" format (32 hex digits,
                // no dashes) is created and stored.
                string deviceId = PlayerPrefs.GetString(DeviceIdKey, "");
                if (deviceId == "") {
                    deviceId = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(DeviceIdKey, deviceId);
                }
                return deviceId;
            }
        }

        private void OnAuthentication(AuthenticationResponse response, Action<LoginResponse> callback) {
            if (response.HasErrors) {
                Debug.LogWarning("Lobby login failed: " + response.Errors.JSON);
                // OnSignedIn does not run, so the lobby stays signed out and only the error JSON
                // is returned.
                Answer(callback, new LoginResponse { error = response.Errors.JSON });
                return;
            }

            // OnSignedIn runs before the callback, so IsAuthorized is already true inside it and
            // the profile request is already on its way.
            OnSignedIn(response.UserId, response.AuthToken);
            Answer(callback, new LoginResponse());
        }

        private void OnSignedIn(string userId, string authToken) {
            this.userId = userId;
            this.authToken = authToken;
            isAuthorized = true;
            MatchInCurrentSessionCount = 0;
            // Counts sign-ins across launches: a stored 4 becomes 5.
            PlayerPrefs.SetInt(SessionNumKey, SessionNum + 1);
            analytics.SetUserId(userId);
            UpdateProfile();
        }

        private void OnAccountDetails(AccountDetailsResponse response) {
            if (response.HasErrors) {
                Debug.LogWarning("Profile request failed: " + response.Errors.JSON);
                RequestingProfileStatus = RequestingProfileStatus.Failed;
                return;
            }

            Profile profile = LocalProfile;
            profile.id = response.UserId;
            profile.displayName = response.DisplayName;
            // A missing currency reads as 0, and a negative amount is raised to 0 before the
            // unsigned cast.
            profile.gold = (uint)Math.Max(0, response.Currencies.GetLong(GoldCurrency) ?? 0);
            profile.silver = (uint)Math.Max(0, response.Currencies.GetLong(SilverCurrency) ?? 0);

            var linkedAccounts = new List<Profile.LinkedAccount>();
            // Keys are kept only when Enum.TryParse matches a LinkedAccountType name; any other
            // key is dropped.
            foreach (KeyValuePair<string, object> externalId in response.ExternalIds.BaseData) {
                Profile.LinkedAccount.LinkedAccountType type;
                if (Enum.TryParse(externalId.Key, out type)) {
                    linkedAccounts.Add(new Profile.LinkedAccount { linkedAccountType = type, id = Convert.ToString(externalId.Value) });
                }
            }
            profile.linkedAccounts = linkedAccounts.ToArray();

            GSData scriptData = response.ScriptData ?? new GSData(new Dictionary<string, object>());
            // JsonUtility gives defaults for parts the data lacks, so each assignment below checks
            // has() first and does not overwrite the profile with empty values.
            var data = JsonUtility.FromJson<ProfileData>(scriptData.JSON);
            Func<string, bool> has = scriptData.BaseData.ContainsKey;

            // The catalogue's goods with their costs, and the held ones with their amounts.
            var goods = data.virtualGoods.ToDictionary(good => good.name);
            // Catalogue names must be unique, since ToDictionary above throws on a repeated key.
            // Each held good is added under its name or updated with its held amount.
            foreach (KeyValuePair<string, object> held in response.VirtualGoods.BaseData) {
                VirtualGoodInfo good;
                goods.TryGetValue(held.Key, out good);
                good.name = held.Key;
                good.possessionAmount = Convert.ToInt32(held.Value);
                goods[held.Key] = good;
            }
            // Replaced before the skill loop below, which reads from it.
            VirtualGoodsInfo.Set(goods.Values.ToArray());

            // Local time: the menu counts the special offer's days from it against DateTime.Now.
            if (has("created")) {
                // created is in milliseconds since the Unix epoch.
                PlayerCreationTime = DateTimeOffset.FromUnixTimeMilliseconds(data.created).LocalDateTime;
            }
            if (has("curCharacterType")) {
                profile.curCharacterType = data.curCharacterType;
            }
            if (has("levelInfo")) {
                profile.levelInfo = data.levelInfo;
            }
            if (has("activeSkillSet")) {
                SetSkills(profile.activeSkillSet, data.activeSkillSet);
            }
            if (has("passiveSkillSet")) {
                SetSkills(profile.passiveSkillSet, data.passiveSkillSet);
            }
            // Runs after both skill sets are updated, so isEquipped matches the new slots; each
            // known skill gets its count and cost from the goods.
            foreach (Skill skill in SkillSystem.skills.Values) {
                VirtualGoodInfo good = VirtualGoodsInfo.GetVirtualGoodInfo(skill.Code);
                skill.count = good.possessionAmount;
                skill.cost = good.softCurrencyCost;
                skill.isEquipped = profile.activeSkillSet.HasSkill(skill) || profile.passiveSkillSet.HasSkill(skill);
            }
            if (has("chestSlotsInfo")) {
                profile.ChestSlotsInfo = data.chestSlotsInfo;
            }
            if (has("charactersInfo")) {
                profile.charactersInfo = new CharactersInfo(data.charactersInfo);
            }
            if (has("customizationInfo")) {
                profile.customizationInfo = new CharCustomizationInfo(data.customizationInfo.data);
            }
            if (has("ratingSystemInfo")) {
                profile.ratingSystemInfo = data.ratingSystemInfo;
            }
            if (has("curWeeklyEventInfo")) {
                profile.curWeeklyEventInfo = data.curWeeklyEventInfo;
            }
            if (has("lastWeeklyEventInfo")) {
                profile.lastWeeklyEventInfo = data.lastWeeklyEventInfo;
            }
            if (has("levelsInfo")) {
                LevelsInfo = data.levelsInfo;
            }
            if (has("generalNewsfeed")) {
                GeneralNewsfeed = data.generalNewsfeed;
            }
            if (has("matchResultInfo")) {
                MatchResultInfo = data.matchResultInfo;
            }

            // The one place where ProfileReceived becomes true.
            ProfileReceived = true;
            RequestingProfileStatus = RequestingProfileStatus.Success;
            if (OnChestSlotsUpdated != null) {
                OnChestSlotsUpdated();
            }
            // Events are raised after every field is set, so handlers see the whole new profile.
            if ((has("charactersInfo") || has("customizationInfo")) && OnCharactersInfoUpdated != null) {
                OnCharactersInfoUpdated();
            }
            if (has("ratingSystemInfo") && OnRatingSystemInfoUpdated != null) {
                OnRatingSystemInfoUpdated();
            }
            if (has("matchResultInfo") && OnMatchResultReceived != null) {
                OnMatchResultReceived();
            }
        }

        /// <summary>
        /// Puts into each slot the skill whose code the server gives for it; a code that names no
        /// skill, or no code, leaves the slot empty.
        /// </summary>
        private static void SetSkills(SkillSet skillSet, string[] codes) {
            for (int slot = 0; slot < skillSet.SlotsCount; slot++) {
                Skill skill = null;
                // Example: four slots with two codes leave slots 2 and 3 empty.
                if (slot < codes.Length && codes[slot] != null) {
                    SkillSystem.skills.TryGetValue(codes[slot], out skill);
                }
                skillSet.SetSkill(slot, skill);
            }
        }

        private void OnMatchFound(MatchFoundMessage message) {
            // Messages arriving when no search is running, such as after a cancel, are dropped.
            if (MatchMakingStatus != MatchMakingStatus.InProgress) {
                return;
            }

            MatchInfo = new MatchInfo {
                matchId = message.MatchId,
                isTutorial = message.MatchShortCode == MatchTypes.TutorialMatch,
                host = message.Host,
                port = message.Port ?? 0,
                accessToken = message.AccessToken
            };
            foreach (MatchFoundMessage._Participant participant in message.Participants) {
                var data = JsonUtility.FromJson<ParticipantData>(participant.ParticipantData.JSON);
                var player = new PlayerInfo {
                    peerId = participant.PeerId ?? 0,
                    name = participant.DisplayName,
                    level = data.level,
                    characterType = data.characterType,
                    skin = data.skin,
                    parachute = data.parachute
                };
                SetSkills(player.activeSkillSet, data.activeSkillSet);
                SetSkills(player.passiveSkillSet, data.passiveSkillSet);
                MatchInfo.players.Add(player);
            }
            MatchInCurrentSessionCount++;
            // Counts matches found, whether or not the game later connects to them.
            PlayerPrefs.SetInt(PlayedMatchCountKey, PlayedMatchCount + 1);
            MatchMakingStatus = MatchMakingStatus.MatchFound;
        }

        private void OnMatchNotFound(MatchNotFoundMessage message) {
            if (MatchMakingStatus == MatchMakingStatus.InProgress) {
                MatchMakingStatus = MatchMakingStatus.MatchNotFound;
            }
        }

        private void LinkAccount(Profile.LinkedAccount.LinkedAccountType type, string token, LinkAccountMode mode, Action<LinkAccountResponse> callback) {
            SendEvent("LinkAccount",
                request => request.SetEventAttribute("type", type.ToString()).SetEventAttribute("token", token).SetEventAttribute("mode", (long)mode),
                response => Answer(callback, Read<LinkAccountResponse>(response)));
        }

        /// <summary>
        /// A purchase that goes through refreshes the profile before the callback.
        /// </summary>
        private void Buy(string code, string currency, Action<BuyVirtualGoodResponse> callback) {
            var request = new BuyVirtualGoodsRequest().SetShortCode(code).SetQuantity(1);
            // Without a currency, no currency short code is sent.
            if (currency != null) {
                request.SetCurrencyShortCode(currency);
            }
            request.Send(response => {
                if (response.HasErrors) {
                    Debug.LogWarning("Purchase of " + code + " failed: " + response.Errors.JSON);
                } else {
                    // Asks for a fresh profile after success; the callback below runs in both
                    // cases with the answer read from the script data.
                    UpdateProfile();
                }
                Answer(callback, Read<BuyVirtualGoodResponse>(response));
            });
        }

        /// <summary>
        /// Runs an event script on the server; onAnswer gets its answer. An event that goes through
        /// refreshes the profile first.
        /// </summary>
        private void SendEvent(string eventKey, Action<LogEventRequest> setAttributes, Action<GSResponse> onAnswer) {
            var request = new LogEventRequest().SetEventKey(eventKey);
            if (setAttributes != null) {
                setAttributes(request);
            }
            // UpdateProfile only sends its request, so onAnswer runs before the refreshed profile
            // arrives through OnAccountDetails.
            request.Send(response => {
                if (response.HasErrors) {
                    Debug.LogWarning("Lobby event " + eventKey + " failed: " + response.Errors.JSON);
                } else {
                    UpdateProfile();
                }
                if (onAnswer != null) {
                    onAnswer(response);
                }
            });
        }

        /// <summary>
        /// The answer's data, read from its script data, with the errors when it failed.
        /// </summary>
        private static T Read<T>(GSResponse response) where T : Response, new() {
            // Without script data, a new T with default values is returned.
            T answer = response.ScriptData != null ? JsonUtility.FromJson<T>(response.ScriptData.JSON) : new T();
            if (response.HasErrors) {
                answer.error = response.Errors.JSON;
            }
            return answer;
        }

        private static void Answer<T>(Action<T> callback, T response) where T : Response {
            // Callers may pass null to ignore the answer.
            if (callback != null) {
                callback(response);
            }
        }

        /// <summary>
        /// What a match needs of a participant's profile, as StartMatchMaking sends it.
        /// </summary>
        [Serializable]
        private class ParticipantData {
            /// <summary>
            /// Field names match the keys that StartMatchMaking puts into the participant data.
            /// </summary>
            public CharacterType characterType;
            public string skin;
            public string parachute;
            public int level;
            public string[] activeSkillSet;
            public string[] passiveSkillSet;
        }

        /// <summary>
        /// The profile's parts as the account details' script data carries them, each under the
        /// name of its field; a part that the data lacks keeps what the profile holds.
        /// virtualGoods lists the catalogue's goods with their costs.
        /// </summary>
        [Serializable]
        private class ProfileData {
            /// <summary>
            /// Milliseconds since the Unix epoch, turned into PlayerCreationTime.
            /// </summary>
            public long created;
            public CharacterType curCharacterType;
            public ProfileLevelInfo levelInfo;
            public string[] activeSkillSet;
            public string[] passiveSkillSet;
            public ChestSlotsInfo chestSlotsInfo;
            public _CharactersInfo charactersInfo;
            public CustomizationInfo customizationInfo;
            public RatingSystemInfo ratingSystemInfo;
            public WeeklyEventInfo curWeeklyEventInfo;
            public WeeklyEventInfo lastWeeklyEventInfo;
            public LevelsInfo levelsInfo;
            public string[] generalNewsfeed;
            public MatchResultInfo matchResultInfo;
            /// <summary>
            /// Starts empty, and OnAccountDetails indexes it by name.
            /// </summary>
            public VirtualGoodInfo[] virtualGoods = new VirtualGoodInfo[0];
        }
    }
}
