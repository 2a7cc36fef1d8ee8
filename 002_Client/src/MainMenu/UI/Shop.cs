/*
 * Builds and runs the main-menu shop screen. A single horizontal scroll row can show store
 * products from the Google purchase manager, passive skill packs, or virtual goods fetched from
 * the lobby server, plus a rewarded-advertisement slot. Each Fill method reuses pooled product
 * cards from two lists, lays them out from the left and wires their buttons, then hides the cards
 * of the other pool and any leftovers. Purchases go either to the Google purchase manager or to
 * the lobby network, and a progress overlay stays up until the result arrives. The advertisement
 * cooldown lives in static fields backed by PlayerPrefs, so it carries over between shop instances
 * and app restarts, and Update redraws its countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Advertisements;
using Client.Analytics;
using Client.Lobby;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Every child path searched below is looked up under the inherited Transform. If a child in
    /// the prefab is renamed, Find returns null and the following .gameObject or GetComponent call
    /// throws.
    /// </summary>
    internal class Shop : MenuView
    {
        /// <summary>
        /// Cooldown between advertisement rewards. SetAdvertisementAvailableDate adds it to the
        /// stored last-receive time, so a reward taken at 12:00 UTC unlocks the next one at 15:00
        /// UTC.
        /// </summary>
        internal static readonly TimeSpan AdvertisementReceiveDelay = TimeSpan.FromHours(3);
        /// <summary>
        /// PlayerPrefs key that holds the last reward time as DateTime.ToBinary text. A missing key
        /// reads as "0", which SetAdvertisementAvailableDate treats as "available now".
        /// </summary>
        internal const string AdvertisementLastReceiveDateTimeKey = "AdvertisementLastReceiveDateTime";
        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, so the silver reward from
        /// UpdateAfterShowAdvertisement lies between 100 and 124.
        /// </summary>
        private const int MinAdvertisementRewardInShop = 100;
        private const int MaxAdvertisementRewardInShop = 125;
        /// <summary>
        /// Gap in layout units between neighbouring cards. It is used for both card positions and
        /// the total content width, so those two calculations stay consistent.
        /// </summary>
        private const float DistanceBetweenProducts = 25f;

        readonly MainMenuManager mainMenuManager;

        readonly RectTransform contentTransform;

        readonly GameObject shopUnavailableTextObject;
        /// <summary>
        /// Inactive card inside the scroll content from which every product card is cloned. It is
        /// switched on only while a list is being filled and switched off again at the end.
        /// </summary>
        readonly GameObject productTemplate;
        readonly ITextMeshProUGUIAdapter descriptionText;
        readonly ITextMeshProUGUIAdapter priceText;
        readonly GameObject buyButtonObject;
        readonly GameObject progressObject;

        /// <summary>
        /// Key into categoryButtonSelectFrames for the active list ("Silver", "passive" or a
        /// virtual category name). It is null before the first fill, which is why every fill checks
        /// it before hiding the previous frame.
        /// </summary>
        string lastSelectedCategory;
        /// <summary>
        /// Index into createdVirtualProductItems when virtualGood is true, and into
        /// createdProductItems otherwise. The shared buy button reads both fields to pick the
        /// product.
        /// </summary>
        int lastSelectedProductIndex;
        bool virtualGood;
        /// <summary>
        /// Card of the advertisement slot while the store list is shown, otherwise null. Every fill
        /// resets it, and Update only redraws the timer while it is set.
        /// </summary>
        private ProductItem advertisementProductItem;
        /// <summary>
        /// Static, so every shop instance shares one cooldown end. It is loaded lazily from
        /// PlayerPrefs by SetAdvertisementAvailableDate.
        /// </summary>
        private static DateTime advertisementNextReceiveAvailableDateTime;

        /// <summary>
        /// Pooled cards for the store list. Index 0 holds the advertisement slot and real products
        /// start at index 1.
        /// </summary>
        readonly List<ProductItem> createdProductItems = new List<ProductItem>();
        /// <summary>
        /// Pooled cards shared by the passive skill list and the virtual goods lists. Each fill
        /// overwrites them from index 0 upward and hides the rest.
        /// </summary>
        readonly List<ProductItem> createdVirtualProductItems = new List<ProductItem>();
        readonly Dictionary<string, GameObject> categoryButtonSelectFrames = new Dictionary<string, GameObject>();
        /// <summary>
        /// Virtual goods cached per category name, so each category is fetched from the lobby
        /// network only once.
        /// </summary>
        Dictionary<string, VirtualGood[]> virtualGoods = new Dictionary<string, VirtualGood[]>();

        /// <summary>
        /// Discount badge per store product, indexed by card position minus one because position 0
        /// is the advertisement slot. A value of 0 hides the badge.
        /// </summary>
        private static readonly int[] ProductDiscontValues = new []{0,10,15,25,30};
        /// <summary>
        /// Handles to one cloned card's child objects, resolved once in InstantiateProductItem so
        /// refills don't search the hierarchy again. It also holds the name, code and costs of the
        /// product the card currently shows.
        /// </summary>
        class ProductItem
        {
            internal string name;
            internal string code;
            internal GameObject itemObject;
       
            internal RectTransform rectTransform;
            internal GameObject selectFrame;
            internal GameObject priceObj;
            internal GameObject priceBtn;
            internal GameObject counterObj;
            internal GameObject currencyImageObj;
            internal ITextMeshProUGUIAdapter nameText;
            internal ITextMeshProUGUIAdapter priceText;
            internal ITextMeshProUGUIAdapter priceBtnText;
            internal ITextMeshProUGUIAdapter fullBtntext;
            internal ITextMeshProUGUIAdapter counterText;
            internal ITextMeshProUGUIAdapter descText;
            internal GameObject advertisementHeaderObj;
            internal GameObject presentHeaderObj;
            internal GameObject advertisementTimerObj;
            internal ITextMeshProUGUIAdapter advertisementTimerText;
            internal GameObject advertisementObj;
            internal GameObject inactiveAdvertisementObj;
            internal GameObject productHeaderObj;
            internal ITextMeshProUGUIAdapter productDiscontText;
            internal DownloadableIcon image;
            /// <summary>
            /// Costs are filled only for virtual goods, and exactly one of the two is nonzero. The
            /// buy handler compares them against the profile balances.
            /// </summary>
            internal int costGold;
            internal int costSilver;
        }
        
        /// <summary>
        /// Guards the lazy load in GetAdAvailableTime. Every SetAdvertisementAvailableDate call
        /// sets it.
        /// </summary>
        private static bool adsAvailableDateInited = false;

        /// <summary>
        /// Resolves the fixed UI parts, clears the description and price labels, wires the shared
        /// buy button and registers the category buttons. The select frames must be registered
        /// here, because every fill indexes categoryButtonSelectFrames by key.
        /// </summary>
        internal Shop(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Shop")
        {
            this.mainMenuManager = mainMenuManager;

            contentTransform = Transform.Find("FrameBody/Scroll View/Viewport/Content").GetComponent<RectTransform>();
            shopUnavailableTextObject = Transform.Find("FrameBody/ShopUnavailableText").gameObject;
            shopUnavailableTextObject.SetActive(false);
            
            productTemplate = contentTransform.Find("Product").gameObject;
            descriptionText = Transform.Find<ITextMeshProUGUIAdapter>("ProductDescription");
            priceText = Transform.Find<ITextMeshProUGUIAdapter>("ProductPrice");
            descriptionText.Text = "";
            priceText.Text = "";

            progressObject = Transform.Find("Progress").gameObject;
            buyButtonObject = Transform.Find("BuyButton").gameObject;
            // Shared buy button, acting on whatever SelectVirtualProduct or SelectProduct last
            // chose through virtualGood and lastSelectedProductIndex.
            buyButtonObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                progressObject.SetActive(true);
                
                var analyticsData = new AnalyticsData("PurchaseInShop");
                if(virtualGood)
                {
                    uint gold = mainMenuManager.lobbyNetwork.LocalProfile.gold;
                    uint silver = mainMenuManager.lobbyNetwork.LocalProfile.silver;
                    var product = createdVirtualProductItems[lastSelectedProductIndex];
                    // Only one cost is nonzero, so at most one of these checks can fail. For
                    // example, costSilver 300 with 120 silver opens the Silver list instead of
                    // buying, and the overlay is hidden again.
                    if(product.costSilver > silver)
                    {
                        mainMenuManager.ShowShop("Silver");
                        progressObject.SetActive(false);
                        return;
                    }
                    if(product.costGold > gold)
                    {
                        mainMenuManager.ShowShop("Gold");
                        progressObject.SetActive(false);
                        return;
                    }
                    // The progress overlay stays on until VirtualPurchaseResult or an error
                    // response turns it off.
                    mainMenuManager.lobbyNetwork.BuyVirtualGood(createdVirtualProductItems[lastSelectedProductIndex].code, resp =>
                    {
                        if(resp.HasError)
                        {
                            progressObject.SetActive(false);
                            return;
                        }
                        VirtualPurchaseResult(resp.rewardInfo);
                    });
                    // The analytics event is sent as soon as the request starts, not after its
                    // result, so it counts attempts rather than completed purchases.
                    analyticsData.AddParam("name", createdVirtualProductItems[lastSelectedProductIndex].code);
                }
                else
                {
                    // PurchaseResult hides the overlay whatever the outcome. The analytics name is
                    // the store product name rather than a code.
                    mainMenuManager.googlePurchaseManager.BuyProduct(createdProductItems[lastSelectedProductIndex].name, 0, PurchaseResult);
                    analyticsData.AddParam("name", createdProductItems[lastSelectedProductIndex].name);
                }
                
                mainMenuManager.lobbyNetwork.SendAnalyticsEvent(analyticsData);
            });
            
            InitCategoryButton("Gold", "GoldButton");
            InitCategoryButton("Silver", "SilverButton");
            InitPassiveAbilitiesCategory("BoosterPacksButton");
        }

        /// <summary>
        /// Gives other screens the shared cooldown end. It reads PlayerPrefs on first use, so the
        /// value is valid even if no shop list has been filled yet.
        /// </summary>
        public static DateTime GetAdAvailableTime()
        {
            if (!adsAvailableDateInited)
            {
                SetAdvertisementAvailableDate();
            }
            return advertisementNextReceiveAvailableDateTime;
        }

        /// <summary>
        /// Rebuilds the passive list only when it is the active one, so skill counts and costs
        /// follow the profile. The booster packs button is enabled only above level 1.
        /// </summary>
        internal void Refresh()
        {
            if (lastSelectedCategory == "passive")
            {
                FillPassiveAbilitiesCategory();
            }
            Transform.Find("FrameHead/BoosterPacksButton").GetComponent<Button>().interactable = mainMenuManager.lobbyNetwork.LocalProfile.levelInfo.level > 1;
        }

        /// <summary>
        /// Registers a category button and hides its select frame. Dictionary.Add throws on a
        /// repeated key, so each category name may be registered only once.
        /// </summary>
        private void InitCategoryButton(string categoryName, string buttonName)
        {
            var buttonTransform = Transform.Find("FrameHead/" + buttonName);
            var selectFrame = buttonTransform.Find("SelectFrame").gameObject;
            buttonTransform.GetComponent<Button>().onClick.AddListener(() => FillCategory(categoryName));
            selectFrame.SetActive(false);
            categoryButtonSelectFrames.Add(categoryName, selectFrame);
        }

        /// <summary>
        /// Works like InitCategoryButton, but under the fixed key "passive", which is the key
        /// Refresh and FillPassiveAbilitiesCategory rely on.
        /// </summary>
        private void InitPassiveAbilitiesCategory(string buttonName)
        {
            var buttonTransform = Transform.Find("FrameHead/" + buttonName);
            var selectFrame = buttonTransform.Find("SelectFrame").gameObject;
            buttonTransform.GetComponent<Button>().onClick.AddListener((() => FillPassiveAbilitiesCategory()));
            selectFrame.SetActive(false);
            categoryButtonSelectFrames.Add("passive", selectFrame);
        }

        /// <summary>
        /// On click, uses the cached goods if present. Otherwise it fetches them once from the
        /// lobby network, stores them in virtualGoods and then fills the list.
        /// </summary>
        private void InitVirtualCategoryButton(string categoryName, string buttonName)
        {
            var buttonTransform = Transform.Find("FrameHead/" + buttonName);
            var selectFrame = buttonTransform.Find("SelectFrame").gameObject;
            buttonTransform.GetComponent<Button>().onClick.AddListener(()=>
            {
                if (virtualGoods.ContainsKey(categoryName))
                {
                    FillVirtualCategory(categoryName);
                }
                else
                {
                    mainMenuManager.lobbyNetwork.GetVirtualGoods(categoryName, goods =>
                    {
                        virtualGoods[categoryName] = goods;
                        FillVirtualCategory(categoryName);
                    });
                }
            });
            selectFrame.SetActive(false);
            categoryButtonSelectFrames.Add(categoryName, selectFrame);
        }

        /// <summary>
        /// Shows one card per passive skill, reusing createdVirtualProductItems from index 0 and
        /// hiding every store card. Unlike FillVirtualCategory it rebuilds even when its category
        /// is already selected, which lets Refresh update the counts.
        /// </summary>
        internal void FillPassiveAbilitiesCategory()
        {
            advertisementProductItem = null;
            string name = "passive";
            shopUnavailableTextObject.SetActive(false);
            if (lastSelectedCategory != null)
            {
                categoryButtonSelectFrames[lastSelectedCategory].SetActive(false);
            }

            lastSelectedCategory = name;
            categoryButtonSelectFrames[lastSelectedCategory].SetActive(true);

            productTemplate.SetActive(true);
            int productCount = 0;
            
            foreach (var skillPair in SkillSystem.passiveSkills)
            {
                var skill = skillPair.Value;
                ProductItem product;
                if(productCount < createdVirtualProductItems.Count)
                {
                    product = createdVirtualProductItems[productCount];
                }
                else
                {
                    product = InstantiateProductItem();
                    createdVirtualProductItems.Add(product);
                }
                // Removes listeners left over from a virtual goods fill, so a reused card neither
                // selects a chest nor buys twice. The card body gets no new listener, so only the
                // price button does anything here.
                product.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
                product.priceBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                product.priceBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Each price button requests that skill's purchase directly, without the
                    // shared buy button. A foreach variable is fresh per iteration, so each
                    // closure keeps its own skillPair.
                    mainMenuManager.OnSkillPurchaseRequest(skillPair.Value, -2);
                });

                product.itemObject.SetActive(true);
                product.counterObj.SetActive(true);
                product.selectFrame.SetActive(false);
                
                product.advertisementObj.SetActive(false);
                product.advertisementHeaderObj.SetActive(false);
                product.presentHeaderObj.SetActive(false);
                product.productHeaderObj.SetActive(false);
                product.advertisementTimerObj.SetActive(false);
                product.inactiveAdvertisementObj.SetActive(false);

                product.descText.Text = LocalizationManager.GetLocalizedValue("skillDesc" + skill.Name);
                // With card width 200, card 0 sits at x 100, card 1 at 325 and card 2 at 550. The
                // formula is index times width, plus half a width, plus 25 per gap before the
                // card.
                product.rectTransform.anchoredPosition = new Vector2((productCount * product.rectTransform.sizeDelta.x) + (product.rectTransform.sizeDelta.x/2f) + (DistanceBetweenProducts * productCount),0);
                product.name = skill.Name;
                product.code = skill.Code;
                product.itemObject.name = skill.Name;
                product.counterText.Text = skill.count.ToString();
                product.nameText.Text = LocalizationManager.GetLocalizedValue("skillName" + skill.Name);
                product.image.DownloadIcon("Sprites/Items/Consumables/" + skill.Name);
                product.priceBtn.SetActive(true);
                product.priceObj.SetActive(false);
                product.priceBtnText.Text = skill.cost.ToString();
                product.fullBtntext.GameObject.SetActive(false);
                ++productCount;
            }
            // Three cards of width 200 give a content width of 3*200 + 3*25 = 675, which keeps the
            // last card inside the scroll area.
            contentTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(productCount * productTemplate.GetComponent<RectTransform>().sizeDelta.x + productCount * DistanceBetweenProducts, contentTransform.sizeDelta.y);
            // Hides leftover pooled cards from a longer previous list. For example, six chest
            // cards followed by four skills leaves cards 4 and 5 hidden.
            for(int i = productCount; i < createdVirtualProductItems.Count; ++i)
            {
                createdVirtualProductItems[i].itemObject.SetActive(false);
            }
            for(int i = 0; i < createdProductItems.Count; ++i)
            {
                createdProductItems[i].itemObject.SetActive(false);
            }
            productTemplate.SetActive(false);
            // Skill purchases go through the card price buttons, so the shared buy button and its
            // labels are cleared.
            buyButtonObject.SetActive(false);
            descriptionText.Text = "";
            priceText.Text = "";
        }

        /// <summary>
        /// Clones the template under the same parent without changing its local layout, and
        /// resolves every child the fills use. The clone copies the template's active state, which
        /// is why the fills set each card active explicitly.
        /// </summary>
        private ProductItem InstantiateProductItem()
        {
            var itemObject = UnityEngine.Object.Instantiate(productTemplate, productTemplate.transform.parent, false);
            var product = new ProductItem
            {
                itemObject = itemObject,
                rectTransform = itemObject.GetComponent<RectTransform>(),
                selectFrame = itemObject.transform.Find("Body/SelectFrame").gameObject,
                priceObj = itemObject.transform.Find("Price").gameObject,
                priceBtn = itemObject.transform.Find("BuyBtnObj").gameObject,
                counterObj = itemObject.transform.Find("Body/CounterBg").gameObject,
                currencyImageObj = itemObject.transform.Find("BuyBtnObj/CurrencyImg").gameObject,
                nameText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Body/Head/Name"),
                image = itemObject.transform.Find<DownloadableIcon>("Body/ImageFill/Image"),
                priceText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Price/Text"),
                priceBtnText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("BuyBtnObj/CostText"),
                fullBtntext = itemObject.transform.Find<ITextMeshProUGUIAdapter>("BuyBtnObj/FullText"),
                counterText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Body/CounterBg/CountText"),
                descText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Body/Desc"),
                advertisementObj = itemObject.transform.Find("BuyBtnObj/Advertisement").gameObject,
                advertisementHeaderObj = itemObject.transform.Find("AdvertisementHeader").gameObject,
                advertisementTimerObj = itemObject.transform.Find("AdvertisementTimer").gameObject,
                presentHeaderObj = itemObject.transform.Find("PresentHeader").gameObject,
                advertisementTimerText = itemObject.transform.Find("AdvertisementTimer/Text").GetComponent<ITextMeshProUGUIAdapter>(),
                productHeaderObj = itemObject.transform.Find("ProductHeader").gameObject,
                productDiscontText = itemObject.transform.Find("ProductHeader/Discont").GetComponent<ITextMeshProUGUIAdapter>(),
                inactiveAdvertisementObj = itemObject.transform.Find("InactiveAdvertisement").gameObject
            };
            return product;
        }

        /// <summary>
        /// Shows a cached virtual category. If the category is not cached yet, it requests the
        /// goods and returns; the callback stores them and calls this method again. Reselecting the
        /// category that is already active returns without rebuilding.
        /// </summary>
        internal void FillVirtualCategory(string name)
        {
            advertisementProductItem = null;
            if (!virtualGoods.ContainsKey(name))
            {
                mainMenuManager.lobbyNetwork.GetVirtualGoods(name, g =>
                {
                    virtualGoods[name] = g;
                    FillVirtualCategory(name);
                });
                return;
            }

            if (lastSelectedCategory == name)
            {
                return;
            }

            shopUnavailableTextObject.SetActive(false);
            if (lastSelectedCategory != null)
            {
                categoryButtonSelectFrames[lastSelectedCategory].SetActive(false);
            }

            lastSelectedCategory = name;
            categoryButtonSelectFrames[lastSelectedCategory].SetActive(true);
            var goods = virtualGoods[name];
            productTemplate.SetActive(true);
            for (int i = 0; i < goods.Length; ++i)
            {
                
                ProductItem product;
                if(i < createdVirtualProductItems.Count)
                {
                    product = createdVirtualProductItems[i];
                    // A for loop has one shared variable, so a lambda capturing i directly would
                    // see goods.Length once the loop has finished. Copying it into a local keeps
                    // each card's own index.
                    int reusedIndex = i;
                    product.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
                    product.itemObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        SelectVirtualProduct(reusedIndex);
                    });
                }
                else
                {
                    product = InstantiateProductItem();
                    int index = i;
                    // rectTransform is a component on itemObject, so this is the same Button that
                    // the reuse branch rewires.
                    product.rectTransform.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        SelectVirtualProduct(index);
                    });

                    createdVirtualProductItems.Add(product);
                }

                
                product.itemObject.SetActive(true);
                product.counterObj.SetActive(false);
                product.selectFrame.SetActive(false);

                product.advertisementObj.SetActive(false);
                product.advertisementHeaderObj.SetActive(false);
                product.presentHeaderObj.SetActive(false);
                product.productHeaderObj.SetActive(false);
                product.advertisementTimerObj.SetActive(false);
                product.inactiveAdvertisementObj.SetActive(false);

                product.rectTransform.anchoredPosition = new Vector2((i * product.rectTransform.sizeDelta.x) + (product.rectTransform.sizeDelta.x/2f) + (DistanceBetweenProducts * i),0);
                VirtualGood good = goods[i];
                product.name = good.name;
                product.code = good.code;
                product.itemObject.name = good.name;
                product.nameText.Text = LocalizationManager.GetLocalizedValue("chest_" + good.name);
                product.image.DownloadIcon("Sprites/LootBoxes/" + good.name);
                // Silver wins when both costs are set. A good with costSilver 50 and costGold 10
                // shows and charges only 50 silver, and its stored costGold is 0.
                if(good.costSilver > 0)
                {
                    product.priceText.Text = good.costSilver + " " + LocalizationManager.GetLocalizedValue("currencyNameSilver");
                    product.costSilver = good.costSilver;
                    product.costGold = 0;
                }
                else
                {
                    product.priceText.Text = good.costGold + " " + LocalizationManager.GetLocalizedValue("currencyNameGold");
                    product.costGold = good.costGold;
                    product.costSilver = 0;
                }
                // Virtual goods show a plain price label. Buying goes through card selection and
                // then the shared buy button.
                product.priceBtn.SetActive(false);
                product.priceObj.SetActive(true);
            }
            contentTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(goods.Length * productTemplate.GetComponent<RectTransform>().sizeDelta.x + goods.Length * DistanceBetweenProducts, contentTransform.sizeDelta.y);
            for(int i = goods.Length; i < createdVirtualProductItems.Count; ++i)
            {
                createdVirtualProductItems[i].itemObject.SetActive(false);
            }
            for(int i = 0; i< createdProductItems.Count; ++i)
            {
                createdProductItems[i].itemObject.SetActive(false);
            }
            productTemplate.SetActive(false);
            buyButtonObject.SetActive(false);
            descriptionText.Text = "";
            priceText.Text = "";
        }

        /// <summary>
        /// Shows the store products, with an advertisement slot in front. The name argument is
        /// replaced by "Silver", so every call, including Show's "Gold", lists the Silver category
        /// and highlights the Silver button.
        /// </summary>
        internal void FillCategory(string name)
        {
            advertisementProductItem = null;
            name = "Silver";
            shopUnavailableTextObject.SetActive(false);
            if (lastSelectedCategory != null)
            {
                categoryButtonSelectFrames[lastSelectedCategory].SetActive(false);
            }

            lastSelectedCategory = name;
            categoryButtonSelectFrames[lastSelectedCategory].SetActive(true);
            productTemplate.SetActive(true);
            // If the purchase manager is not initialized, the array is empty and only the
            // advertisement slot appears.
            var googleProducts = (mainMenuManager.googlePurchaseManager.IsInitialized)
                ? mainMenuManager.googlePurchaseManager.categories[name]
                : new GooglePurchaseManager.GoogleProduct[0];

            if (name == "Silver")
            {
                // Shifts the products one place right to open slot 0 for the advertisement: [A,B]
                // becomes [A,B,null], then [A,B,B], then [A,A,B], and finally [null,A,B].
                Array.Resize(ref googleProducts, googleProducts.Length + 1);
                for (int i = googleProducts.Length - 2; i >= 0; --i)
                {
                    googleProducts[i + 1] = googleProducts[i];
                }
                googleProducts[0] = null;
            }
           
            for (int i = 0; i < googleProducts.Length; ++i)
            {
                var product = googleProducts[i];

                ProductItem productItem;
                if (i < createdProductItems.Count)
                {
                    productItem = createdProductItems[i];
                }
                else
                {
                    productItem = InstantiateProductItem();
                    createdProductItems.Add(productItem);
                }

                // Store cards are rebuilt on every call, so old listeners are removed first to
                // keep handlers from stacking.
                productItem.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
                productItem.priceBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                // Per-iteration copy so each BuyProduct closure keeps its own card index.
                int index = i;
                

                productItem.itemObject.SetActive(true);
                productItem.counterObj.SetActive(false);
                productItem.selectFrame.SetActive(false);

                productItem.descText.Text = "";
                productItem.rectTransform.anchoredPosition = new Vector2((i * productItem.rectTransform.sizeDelta.x) + (productItem.rectTransform.sizeDelta.x/2f) + (DistanceBetweenProducts * i),0);
                // Resets the icon container's vertical offset to 0 on every fill.
                var imageTransform = productItem.image.transform.parent.GetComponent<RectTransform>();
                imageTransform.localPosition = new Vector3(imageTransform.localPosition.x, 0, imageTransform.localPosition.z);

                // The null entry is the advertisement card. Tapping either the card or its button
                // calls ShowRewardAdvertisement, which enforces the cooldown itself.
                if (product == null)
                {
                    productItem.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
                    productItem.itemObject.GetComponent<Button>().onClick.AddListener(ShowRewardAdvertisement);
                    productItem.itemObject.SetActive(true);
                    productItem.counterObj.SetActive(false);
                    productItem.selectFrame.SetActive(false);
                    productItem.priceBtn.SetActive(true);
                    productItem.priceObj.SetActive(false);
                    productItem.descText.GameObject.SetActive(false);
                    productItem.advertisementObj.SetActive(true);

                    // Until the first reward has ever been received, the slot appears as a present
                    // with no title. After that it appears as an advertisement pack with the
                    // localized reward title.
                    if (PlayerPrefs.GetInt("ReceivedAdvertisementRewardCount", 0) == 0)
                    {
                        productItem.advertisementHeaderObj.SetActive(false);
                        productItem.presentHeaderObj.SetActive(true);
                        productItem.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/present_pack");
                        productItem.nameText.Text = "";
                    }
                    else
                    {
                        productItem.advertisementHeaderObj.SetActive(true);
                        productItem.presentHeaderObj.SetActive(false);
                        productItem.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/advertisement_pack");
                        productItem.nameText.Text = LocalizationManager.GetLocalizedValue("advertisement_reward");
                    }
                    
                    
                    productItem.productHeaderObj.SetActive(false);
                    productItem.advertisementTimerObj.SetActive(false);
                    // Starts out covered by the inactive overlay. Update removes the overlay and
                    // timer once the cooldown has passed, or shows the countdown.
                    productItem.inactiveAdvertisementObj.SetActive(true);
                    
                    productItem.currencyImageObj.SetActive(false);
                    productItem.fullBtntext.GameObject.SetActive(false);
                    productItem.priceBtnText.Text = "";
                    productItem.priceBtn.GetComponent<Button>().onClick.AddListener(ShowRewardAdvertisement);

                    // Remembering this card lets Update refresh its timer. Reloading the date
                    // picks up a reward recorded by UpdateAfterShowAdvertisement.
                    advertisementProductItem = productItem;
                    SetAdvertisementAvailableDate();
                }
                else
                {
                    // The price button buys straight away through BuyProduct. The card body gets
                    // no listener in this branch.
                    productItem.priceBtn.GetComponent<Button>().onClick.AddListener(() => BuyProduct(index));
                    productItem.currencyImageObj.SetActive(false);
                    
                    productItem.advertisementObj.SetActive(false);
                    productItem.advertisementHeaderObj.SetActive(false);
                    productItem.presentHeaderObj.SetActive(false);
                    productItem.advertisementTimerObj.SetActive(false);
                    productItem.inactiveAdvertisementObj.SetActive(false);

                    // i is at least 1 here because slot 0 is the advertisement. So the first real
                    // product reads entry 0 (no badge) and the second reads 10%.
                    if (ProductDiscontValues[i-1] == 0)
                    {
                        productItem.productHeaderObj.SetActive(false);
                    }
                    else
                    {
                        productItem.productHeaderObj.SetActive(true);
                        productItem.productDiscontText.Text = ProductDiscontValues[i-1] + "%";
                    }
                    
                    productItem.name = product.name;
                    productItem.code = "code";
                    productItem.itemObject.name = product.name;
                    productItem.counterText.Text = googleProducts.Length.ToString();
                    // Store titles are cut at the first "(". For example, "500 Silver (Game)"
                    // becomes "500 Silver " with the trailing space kept.
                    string title = product.product.metadata.localizedTitle;
                    int pos = title.IndexOf("(", StringComparison.Ordinal);
                    if (pos != -1)
                    {
                        title = title.Remove(pos);
                    }
                    
                    productItem.nameText.Text = title;
                    productItem.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/" + product.name);
                    productItem.priceBtn.SetActive(true);
                    productItem.priceObj.SetActive(false);
                    // Looks the product up by name in the active category to get its metadata. The
                    // button text is the localized price followed by the ISO currency code.
                    var metadata = mainMenuManager.googlePurchaseManager.categories[lastSelectedCategory].First(p => p.name == product.name).product.metadata;
                    productItem.fullBtntext.GameObject.SetActive(true);
                    productItem.fullBtntext.Text = metadata.localizedPrice + " " + metadata.isoCurrencyCode;
                    productItem.priceBtnText.Text = "";
                }
            }
            contentTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(googleProducts.Length * productTemplate.GetComponent<RectTransform>().sizeDelta.x + googleProducts.Length * DistanceBetweenProducts, contentTransform.sizeDelta.y);
            // The store list hides every skill or virtual card, plus any store cards beyond the
            // current product count.
            for(int i = 0; i < createdVirtualProductItems.Count; ++i)
            {
                createdVirtualProductItems[i].itemObject.SetActive(false);
            }
            for(int i = googleProducts.Length; i < createdProductItems.Count; ++i)
            {
                createdProductItems[i].itemObject.SetActive(false);
            }
            productTemplate.SetActive(false);
            buyButtonObject.SetActive(false);
            descriptionText.Text = "";
            priceText.Text = "";
        }

        /// <summary>
        /// Does nothing while the cooldown runs. The very first reward is granted without showing
        /// an advertisement. Later rewards need a rewarded ad that is available and reaches
        /// Finished, and each attempt's outcome is sent to analytics.
        /// </summary>
        private void ShowRewardAdvertisement()
        {
            if (DateTime.UtcNow < advertisementNextReceiveAvailableDateTime)
            {
                return;
            }

            if (PlayerPrefs.GetInt("ReceivedAdvertisementRewardCount", 0) == 0)
            {
                UpdateAfterShowAdvertisement();
            }
            else if(Main.AdvertisementProvider.IsRewardedAvailable)
            {
                Main.AdvertisementProvider.ShowRewarded(result =>
                {
                    if (result == AdvertisementShowResult.Finished)
                    {
                        UpdateAfterShowAdvertisement();
                    }
                    Main.SendToAnalyticsAdvertisementShowResult(true, result, "Shop");
                });
            }
            else
            {
                Main.SendToAnalyticsAdvertisementShowResult(true, AdvertisementShowResult.Unavailable, "Shop");
            }
        }

        /// <summary>
        /// Records the reward by storing the current UTC time, incrementing the reward count,
        /// saving PlayerPrefs and recomputing the cooldown, so the next reward unlocks three hours
        /// later. It then grants one random passive skill and 100–124 silver, reports them to the
        /// lobby network and shows them.
        /// </summary>
        private void UpdateAfterShowAdvertisement()
        {
            int count = PlayerPrefs.GetInt("ReceivedAdvertisementRewardCount", 0);
            PlayerPrefs.SetString(AdvertisementLastReceiveDateTimeKey, DateTime.UtcNow.ToBinary().ToString());
            PlayerPrefs.SetInt("ReceivedAdvertisementRewardCount", count + 1);
            PlayerPrefs.Save();
            SetAdvertisementAvailableDate();

            // A dictionary has no index, so the loop walks to the chosen position. If no passive
            // skill matches, skillCode stays null.
            int skillIndex = UnityEngine.Random.Range(0, SkillSystem.passiveSkills.Count);
            string skillCode = null;
            int i = 0;
            foreach (var pair in SkillSystem.passiveSkills)
            {
                if (i == skillIndex)
                {
                    skillCode = pair.Key;
                    break;
                }
                ++i;
            }
            RewardInfo rewardInfo = new RewardInfo
            {
                currencies = new[] {new RewardInfo.VirtualGood {name = "Silver", quantity = UnityEngine.Random.Range(MinAdvertisementRewardInShop, MaxAdvertisementRewardInShop)}},
                VGoods = new []
                {
                    new RewardInfo.VirtualGood
                    {
                        name = skillCode,
                        quantity = 1
                    }
                }
            };
                
            mainMenuManager.lobbyNetwork.GiveAdvertisementReward(rewardInfo);
            mainMenuManager.ShowAdsReward(rewardInfo);
        }

        /// <summary>
        /// Marks one virtual card as selected and clears the frames in both pools. It then fills
        /// the description and price labels from the cached goods and shows the shared buy button.
        /// lastSelectedCategory must still be the category the card came from, because First throws
        /// if the code is not found there.
        /// </summary>
        private void SelectVirtualProduct(int index)
        {
            foreach (var item in createdProductItems)
            {
                item.selectFrame.SetActive(false);
            }
            foreach (var item in createdVirtualProductItems)
            {
                item.selectFrame.SetActive(false);
            }
            virtualGood = true;
            lastSelectedProductIndex = index;
            ProductItem selectedProduct = createdVirtualProductItems[index];
            selectedProduct.selectFrame.SetActive(true);
            VirtualGood product = virtualGoods[lastSelectedCategory].First(p => p.code == selectedProduct.code);
            descriptionText.Text =
                LocalizationManager.GetLocalizedValue("chestDescr_" + product.code);
            if (product.costSilver > 0)
            {
                priceText.Text = product.costSilver + " " +
                                 LocalizationManager.GetLocalizedValue("currencyNameSilver");
            }
            else
            {
                priceText.Text = product.costGold + " " +
                                 LocalizationManager.GetLocalizedValue("currencyNameGold");
            }
            buyButtonObject.SetActive(true);
        }

        /// <summary>
        /// Starts a store purchase for the card at index. virtualGood is cleared first, so the
        /// request goes to the Google purchase manager, and the overlay stays on until
        /// PurchaseResult.
        /// </summary>
        private void BuyProduct(int index)
        {
            virtualGood = false;
            lastSelectedProductIndex = index;
            progressObject.SetActive(true);
            
            var analyticsData = new AnalyticsData("PurchaseInShop");
            if(virtualGood)
            {
                uint gold = mainMenuManager.lobbyNetwork.LocalProfile.gold;
                uint silver = mainMenuManager.lobbyNetwork.LocalProfile.silver;
                var product = createdVirtualProductItems[lastSelectedProductIndex];
                if(product.costSilver > silver)
                {
                    mainMenuManager.ShowShop("Silver");
                    progressObject.SetActive(false);
                    return;
                }
                if(product.costGold > gold)
                {
                    mainMenuManager.ShowShop("Gold");
                    progressObject.SetActive(false);
                    return;
                }
                mainMenuManager.lobbyNetwork.BuyVirtualGood(createdVirtualProductItems[lastSelectedProductIndex].code, resp =>
                {
                   if(resp.HasError)
                    {
                        progressObject.SetActive(false);
                        return;
                    }
                    VirtualPurchaseResult(resp.rewardInfo);
                });
                analyticsData.AddParam("name", createdVirtualProductItems[lastSelectedProductIndex].code);
            }
            else
            {
                mainMenuManager.googlePurchaseManager.BuyProduct(createdProductItems[lastSelectedProductIndex].name, 0, PurchaseResult);
                analyticsData.AddParam("name", createdProductItems[lastSelectedProductIndex].name);
            }
            
            mainMenuManager.lobbyNetwork.SendAnalyticsEvent(analyticsData);
        }

        /// <summary>
        /// Store counterpart of SelectVirtualProduct. The description and price labels come from
        /// the product metadata in the active category, found by name.
        /// </summary>
        private void SelectProduct(int index)
        {
            foreach (var item in createdProductItems)
            {
                item.selectFrame.SetActive(false);

            }
            foreach (var item in createdVirtualProductItems)
            {
                item.selectFrame.SetActive(false);

            }
            virtualGood = false;
            lastSelectedProductIndex = index;
            ProductItem selectedProduct = createdProductItems[index];
            selectedProduct.selectFrame.SetActive(true);
            var metadata = mainMenuManager.googlePurchaseManager.categories[lastSelectedCategory].First(p => p.name == selectedProduct.name).product.metadata;
            descriptionText.Text = metadata.localizedDescription;
            priceText.Text = metadata.localizedPrice + " " + metadata.isoCurrencyCode;
            buyButtonObject.SetActive(true);
        }

        /// <summary>
        /// A non-null reward is shown as a bought chest named after the selected card. The progress
        /// overlay is hidden in both cases.
        /// </summary>
        private void VirtualPurchaseResult(RewardInfo rewardInfo)
        {
            if(rewardInfo != null)
            {
                var product = createdVirtualProductItems[lastSelectedProductIndex];
                var chestInfo = new ChestInfo
                {
                    name = product.name,
                    crackingTime = -1f,
                    reward = rewardInfo
                };
                mainMenuManager.ShowBoughtChest(chestInfo);
            }
            
            progressObject.SetActive(false);
            
        }

        /// <summary>
        /// Success and failure are handled the same way: the progress overlay is hidden.
        /// </summary>
        private void PurchaseResult(bool success)
        {
            progressObject.SetActive(false);
        }

        /// <summary>
        /// Opens on the store list, which FillCategory always shows as the Silver category.
        /// </summary>
        public override void Show()
        {
            base.Show();
            FillCategory("Gold");
        }

        /// <summary>
        /// Redraws the advertisement countdown while the shop is visible and the store list is
        /// shown. For example, 1h05m03s left uses the hms format with 1, 5 and 3; 4m10s uses the ms
        /// format; 42s uses the seconds-only format.
        /// </summary>
        internal void Update()
        {
            if (IsVisible && advertisementProductItem != null)
            {
                var time = DateTime.UtcNow;
                if (time >= advertisementNextReceiveAvailableDateTime)
                {
                    advertisementProductItem.inactiveAdvertisementObj.SetActive(false);
                    advertisementProductItem.advertisementTimerObj.SetActive(false);
                }
                else
                {
                    advertisementProductItem.inactiveAdvertisementObj.SetActive(true);
                    advertisementProductItem.advertisementTimerObj.SetActive(true);
                    var delta = advertisementNextReceiveAvailableDateTime - time;
                    if (delta.TotalHours >= 1)
                    {
                        advertisementProductItem.advertisementTimerText.Text = LocalizationManager.GetFormat("advertisement_timer_hms", delta.Hours, delta.Minutes, delta.Seconds);
                    }
                    else if(delta.TotalMinutes >= 1)
                    {
                        advertisementProductItem.advertisementTimerText.Text = LocalizationManager.GetFormat("advertisement_timer_ms", delta.Minutes, delta.Seconds);
                    }
                    else
                    {
                        advertisementProductItem.advertisementTimerText.Text = LocalizationManager.GetFormat("advertisement_timer_s", delta.Seconds);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the stored last reward time. "0" (no reward yet) makes the reward available
        /// immediately; otherwise the next available time is the stored time plus three hours. It
        /// then marks the static cache as loaded.
        /// </summary>
        private static void SetAdvertisementAvailableDate()
        {
            var binaryTime = long.Parse(PlayerPrefs.GetString(AdvertisementLastReceiveDateTimeKey, "0"));
            if (binaryTime == 0)
            {
                advertisementNextReceiveAvailableDateTime = DateTime.UtcNow;

            }
            else
            {
                advertisementNextReceiveAvailableDateTime = DateTime.FromBinary(binaryTime).Add(AdvertisementReceiveDelay);
            } 
            adsAvailableDateInited = true;
        }
    }
}
