/*
 * Shows three special-offer packs loaded from a prefab and builds each pack's reward and price
 * from server data. Fill fetches the "SpecialOffer" virtual goods once. For each good it lists the
 * skins, parachutes and skills in the matching pack view, prices the pack from the store products,
 * and strikes out items the player already owns, showing a silver compensation for them. The
 * resulting reward and compensation are kept on the pack view and passed to OnClickOffer when its
 * buy button is pressed; Update refreshes the header countdown.
 */
using Client.Lobby;
using Client.MonoBehaviours;
using Client.Network.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    class SpecialOfferWindow : MenuView
    {
        /// <summary>
        /// Per-pack UI slots, plus the reward and compensation computed by the last Fill for that
        /// pack.
        /// </summary>
        class PackView
        {
            public GameObject[] skillImages;
            public GameObject[] descTexts;
            public GameObject[] skillTexts;
            public Button costButton;
            public ITextMeshProUGUIAdapter cost;
            public int compensation;
            public RewardInfo reward;
        }

        readonly MainMenuManager mainMenuManager;
        private VirtualGood[] virtualGoods;
        private ITextMeshProUGUIAdapter timerText;
        private const string iconsPath = "UI/RewardIcons/";
        /// <summary>
        /// Used as a bit flag: SetCompensationInfo sets or clears it in the label's font style.
        /// </summary>
        private const int strikethroughFontStyle = (int)TextMeshFontStyles.Strikethrough;
        public event Action<string, int, RewardInfo> OnClickOffer;

        /// <summary>
        /// Keyed by pack name, which must equal the virtual good name returned by the server.
        /// </summary>
        Dictionary<string, PackView> packView = new Dictionary<string, PackView>();

        internal SpecialOfferWindow(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/SpecialOfferWindow")
        {
            this.mainMenuManager = mainMenuManager;

            timerText = Transform.Find("Header/Timer/Time").GetComponent<ITextMeshProUGUIAdapter>();

            InitPackView("special_offer_1");
            InitPackView("special_offer_2");
            InitPackView("special_offer_3");
        }

        internal void InitPackView(string name)
        {
            var view = new PackView();
            var rootTransform = Transform.Find("PackView/" + name);

            // A missing subtree only logs an error; Fill later stops with an error when it reaches
            // a good that has no view.
            if (rootTransform == null)
            {
                Debug.LogError($"Special offer view {name} not found!");
                return;
            }

            // Fixed slots per pack: three icons, two description lines for skins and parachutes,
            // and three skill lines.
            view.skillImages = new GameObject[3];
            view.skillImages[0] = rootTransform.Find("Skills/Skill1").gameObject;
            view.skillImages[1] = rootTransform.Find("Skills/Skill2").gameObject;
            view.skillImages[2] = rootTransform.Find("Skills/Skill3").gameObject;

            view.descTexts = new GameObject[2];
            view.descTexts[0] = rootTransform.Find("DescriptionList/Desc1").gameObject;
            view.descTexts[1] = rootTransform.Find("DescriptionList/Desc2").gameObject;

            view.skillTexts = new GameObject[3];
            view.skillTexts[0] = rootTransform.Find("DescriptionList/Skill1").gameObject;
            view.skillTexts[1] = rootTransform.Find("DescriptionList/Skill2").gameObject;
            view.skillTexts[2] = rootTransform.Find("DescriptionList/Skill3").gameObject;

            view.costButton = rootTransform.Find("Button").GetComponent<Button>();
            view.cost = rootTransform.Find("Button/Desc").GetComponent<ITextMeshProUGUIAdapter>();

            // The lambda captures name, so each button reports its own pack.
            rootTransform.Find("Button").GetComponent<Button>().onClick.AddListener(() => { OnBuyClick(name); });

            packView[name] = view;
        }

        internal void Fill()
        {
            // The first call requests the goods asynchronously and returns. The callback caches
            // them and re-enters Fill, so later calls reuse the cached array.
            if(virtualGoods == null)
            {
                mainMenuManager.lobbyNetwork.GetVirtualGoods("SpecialOffer", (VirtualGood[] goods) => {
                    virtualGoods = goods;
                    Fill();
                });
                return;
            }
            // Exactly three goods are expected, one per pack view.
            if(virtualGoods.Length != 3)
            {
                Debug.LogError("Special offer count must be 3, not " + virtualGoods.Length);
                return;
            }

            // Without an initialized purchase manager the product list is empty, so every pack the
            // player doesn't own shows no price and a disabled button.
            var realGoods = mainMenuManager.googlePurchaseManager.IsInitialized 
                ? mainMenuManager.googlePurchaseManager.categories["SpecialOffer"] 
                : new GooglePurchaseManager.GoogleProduct[0];
            
            foreach (var good in virtualGoods)
            {
                var product = realGoods.FirstOrDefault(p => p.name == good.name);
                string vGoodName = good.name;
                // Returning here also skips every good after this one.
                if (!packView.ContainsKey(vGoodName))
                {
                    Debug.LogError("Cannot find pack view for " + vGoodName);
                    return;
                }
                var view = packView[vGoodName];
                // Reward and compensation are rebuilt from scratch on every Fill, so values from
                // an earlier showing don't accumulate.
                view.reward = new RewardInfo();
                view.compensation = 0;

                bool isBought = false;
                var vGoodInfo = mainMenuManager.lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(vGoodName);
                // Owning the pack itself takes priority over the price; isBought also stops
                // SetCompensationInfo from striking out the pack's items.
                if (vGoodInfo.initialized && vGoodInfo.possessionAmount > 0)
                {
                    isBought = true;
                    view.cost.Text = LocalizationManager.GetLocalizedValue("special_offer_bought");
                    view.costButton.interactable = false;
                }
                else if (product != null)
                {
                    view.cost.Text =  $"{product.product.metadata.localizedPrice} {product.product.metadata.isoCurrencyCode}";
                    view.costButton.interactable = true;
                }
                else
                {
                    view.cost.Text = "";
                    view.costButton.interactable = false;
                }

                // Each content entry is dispatched by name, and names that match none of the three
                // patterns are neither shown nor added to the reward. The three counters track
                // used slots and later decide which slots stay visible, so a pack may use at most
                // two description lines, three icons and three skill lines.
                List<RewardInfo.VirtualGood> goods = new List<RewardInfo.VirtualGood>();
                int skillImageIndex = 0;
                int descTextIndex = 0;
                int skillTextIndex = 0;
                foreach (var content in good.content)
                {
                    if (content.name.EndsWith("Skin"))
                    {
                        GameObject descObj;
                        ITextMeshProUGUIAdapter descText;
                        if (content.name.StartsWith("Base"))
                        {
                            descObj = view.descTexts[descTextIndex++];
                            descText = descObj.GetComponent<ITextMeshProUGUIAdapter>();
                            // Strips the four-character "Base" prefix and the four-character
                            // "Skin" suffix. Example: "BaseXSkin" has length 9, Substring(4, 1)
                            // gives "X", and the key becomes "charNameX".
                            descText.Text = LocalizationManager.GetLocalizedValue("charName" + content.name.Substring(4, content.name.Length - 8));
                        }
                        else
                        {
                            descObj = view.descTexts[descTextIndex++];
                            descText = descObj.GetComponent<ITextMeshProUGUIAdapter>();
                            descText.Text = LocalizationManager.GetLocalizedValue("charCustomCategorySkin") + " " + LocalizationManager.GetLocalizedValue("className" + content.name);
                        }
                        // A non-zero result means the player already owns this item, so it is left
                        // out of the granted goods and its value is added to the pack's
                        // compensation.
                        int compensation = SetCompensationInfo(content.name, isBought, descObj, descText);
                        if (compensation == 0)
                            goods.Add(content);
                        else
                            view.compensation += compensation;
                    }
                    else if (content.name.EndsWith("Parachute"))
                    {
                        GameObject descObj = view.descTexts[descTextIndex++];
                        ITextMeshProUGUIAdapter descText = descObj.GetComponent<ITextMeshProUGUIAdapter>();
                        descText.Text = LocalizationManager.GetLocalizedValue("charCustomCategoryParachute") + " " + LocalizationManager.GetLocalizedValue("vGoodName" + content.name);

                        GameObject skillObj = view.skillImages[skillImageIndex++];
                        // Parachute icons hide the quantity badge; skill icons below show it with
                        // the quantity.
                        skillObj.GetComponentInChildren<DownloadableIcon>().DownloadIcon(iconsPath + content.name);
                        skillObj.transform.Find("CounterBg").gameObject.SetActive(false);

                        int compensation = SetCompensationInfo(content.name, isBought, descObj, descText);
                        if (compensation == 0)
                            goods.Add(content);
                        else
                            view.compensation += compensation;
                    }
                    else if (content.name.StartsWith("skill_"))
                    {
                        // Skills are always granted and never compensated.
                        view.skillTexts[skillTextIndex++].GetComponent<ITextMeshProUGUIAdapter>().Text = LocalizationManager.GetLocalizedValue("vGoodName" + content.name) + " x " + content.quantity;
                        goods.Add(content);

                        GameObject skillObj = view.skillImages[skillImageIndex++];
                        skillObj.GetComponentInChildren<DownloadableIcon>().DownloadIcon(iconsPath + content.name);
                        skillObj.transform.Find("CounterBg").gameObject.SetActive(true);
                        skillObj.GetComponentInChildren<ITextMeshProUGUIAdapter>().Text = (content.quantity + "x");
                    }
                }
                view.reward.VGoods = goods.ToArray();
                if (view.compensation > 0)
                {
                    // The accumulated compensation is paid as a single Silver currency entry; with
                    // none, currencies is null.
                    view.reward.currencies = new RewardInfo.VirtualGood[1];
                    view.reward.currencies[0] = new RewardInfo.VirtualGood() { name = "Silver", quantity = view.compensation };
                }
                else
                    view.reward.currencies = null;

                // Slots beyond the counters are hidden, so a pack with fewer entries shows no
                // leftover content from the prefab or an earlier fill.
                for (int i = 0; i < view.skillImages.Length; ++i)
                    view.skillImages[i].gameObject.SetActive(i < skillImageIndex);
                for (int i = 0; i < view.descTexts.Length; ++i)
                    view.descTexts[i].gameObject.SetActive(i < descTextIndex);
                for (int i = 0; i < view.skillTexts.Length; ++i)
                    view.skillTexts[i].gameObject.SetActive(i < skillTextIndex);
            }
        }

        internal void Update()
        {
            // Counts down to seven days after the player's creation time, shown as days, hours and
            // minutes.
            TimeSpan dif = MainMenuManager.playerCreationTime + TimeSpan.FromDays(7) - DateTime.Now;
            timerText.Text = LocalizationManager.GetFormat("special_offer_timer_dhm", dif.Days, dif.Hours, dif.Minutes);
        }

        public override void Show()
        {
            base.Show();

            // Refilled on every show so that ownership and prices are current.
            Fill();
        }

        void OnBuyClick(string name)
        {
            var view = packView[name];
            // Passes the values from the last Fill; before the first Fill, reward is null and
            // compensation is 0.
            OnClickOffer?.Invoke(name, view.compensation, view.reward);
        }

        int SetCompensationInfo(string vGoodName, bool isBought, GameObject descObj, ITextMeshProUGUIAdapter textObj)
        {
            int result = 0;
            var vGoodInfo = mainMenuManager.lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(vGoodName);
            // There is no strike-out or compensation when the whole pack is bought, the ownership
            // info isn't loaded, or the player owns none of this item. The label style is reset
            // here because views are reused across fills.
            if (isBought || !vGoodInfo.initialized || vGoodInfo.possessionAmount <= 0)
            {
                var margin = textObj.Margin;
                var fontStyle = textObj.FontStyles;
                margin.z = 0;
                fontStyle &= ~strikethroughFontStyle;
                textObj.Margin = margin;
                textObj.FontStyles = fontStyle;
                textObj.Color = Color.white;
                descObj.transform.Find("Compensation").gameObject.SetActive(false);
                return result;
            }
            {
                var margin = textObj.Margin;
                var fontStyle = textObj.FontStyles;
                // For an owned item, the text is struck through and grayed, margin z is set to
                // 120, and the Compensation child shows the amount.
                margin.z = 120;
                fontStyle |= strikethroughFontStyle;
                textObj.Margin = margin;
                textObj.FontStyles = fontStyle;
                textObj.Color = Color.gray;

                // The amount is the compensation of the settings entry with this name, taken only
                // when that entry is a SkinItemData. Otherwise result stays 0 and the caller
                // treats the item as not compensated.
                var charItemsSettings = Client.MonoBehaviours.Settings.Instance.charCustomizationItems;
                for (int i = 0; i < charItemsSettings.Count; ++i)
                {
                    if (charItemsSettings.items[i].name == vGoodName)
                    {
                        if (charItemsSettings.items[i] is Client.Lobby.CharCustomization.SkinItemData skin)
                        {
                            result = skin.compensation;
                            break;
                        }
                    }
                }

                GameObject compesationObj = descObj.transform.Find("Compensation").gameObject;
                compesationObj.SetActive(true);
                compesationObj.GetComponentInChildren<ITextMeshProUGUIAdapter>().Text = result.ToString();
            }

            return result;
        }
    }
}
