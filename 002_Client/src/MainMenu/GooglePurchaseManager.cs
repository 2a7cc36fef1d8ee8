using System;
using System.Collections.Generic;
using System.Linq;
using Client.Network.Lobby;
using GooglePlayBilling;
using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// Real-money purchases through Google Play billing. The store products of each shop category
    /// are the lobby's virtual goods of that category; a purchase counts only when the store says
    /// it is paid and the lobby accepts its receipt.
    /// </summary>
    internal class GooglePurchaseManager
    {
        /// <summary>
        /// The shop categories sold for real money: the silver packs and the special offers.
        /// </summary>
        private static readonly string[] categoryNames = { "Silver", "SpecialOffer" };

        internal class GoogleProduct
        {
            public string name;
            public Product product;
        }

        private readonly MainMenuManager mainMenuManager;
        private bool purchaseInProgress;

        internal readonly Dictionary<string, GoogleProduct[]> categories = new Dictionary<string, GoogleProduct[]>();

        /// <summary>
        /// True once the store is connected and the products of every category have been queried.
        /// A category still empty is asked for again while the lobby is authorized: the first asking
        /// comes before sign-in, which the lobby refuses.
        /// </summary>
        internal bool IsInitialized
        {
            get
            {
                if (BillingClient.IsConnected && mainMenuManager.lobbyNetwork.IsAuthorized)
                {
                    foreach (var category in categoryNames)
                    {
                        GoogleProduct[] products;
                        if (!categories.TryGetValue(category, out products) || products.Length == 0)
                            QueryCategory(category);
                    }
                }
                return BillingClient.IsConnected && categories.Count == categoryNames.Length;
            }
        }

        internal GooglePurchaseManager(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;
            BillingClient.Connect(connected =>
            {
                if (!connected)
                {
                    Debug.LogWarning("Google Play billing is not available");
                    return;
                }
                foreach (var category in categoryNames)
                    QueryCategory(category);
            });
        }

        private void QueryCategory(string category)
        {
            mainMenuManager.lobbyNetwork.GetVirtualGoods(category, goods =>
            {
                string[] names = (goods ?? new VirtualGood[0]).Select(g => g.name).ToArray();
                BillingClient.QueryProducts(names, products =>
                {
                    categories[category] = products.Select(p => new GoogleProduct { name = p.id, product = p }).ToArray();
                });
            });
        }

        /// <summary>
        /// Buys the product named name. The callback gets true only when the store answered paid
        /// and the lobby accepted the receipt, with compensation as the extra it gives.
        /// </summary>
        internal void BuyProduct(string name, int compensation, Action<bool> callback)
        {
            // One purchase at a time; a second request while one runs is refused.
            if (!IsInitialized || purchaseInProgress)
            {
                callback(false);
                return;
            }

            purchaseInProgress = true;
            BillingClient.Purchase(name, purchase =>
            {
                if (!purchase.paid)
                {
                    purchaseInProgress = false;
                    Debug.Log("Purchase of " + name + " is not paid");
                    callback(false);
                    return;
                }

                ILobbyNetwork lobbyNetwork = mainMenuManager.lobbyNetwork;
                lobbyNetwork.ReceiveGoogleProductRequest(purchase.signature, purchase.signedData, compensation, resp =>
                {
                    purchaseInProgress = false;
                    // A receipt the lobby refuses stays unconsumed, so it can be claimed again.
                    if (resp.HasError)
                    {
                        Debug.LogWarning("Google product receipt refused: " + resp.error);
                        callback(false);
                        return;
                    }

                    BillingClient.Consume(purchase);
                    Product product = FindProduct(name);
                    if (product != null)
                        lobbyNetwork.SendRealPaymentAnalytic(name, (float)product.metadata.localizedPrice, name, product.metadata.isoCurrencyCode);
                    callback(true);
                });
            });
        }

        private Product FindProduct(string name)
        {
            foreach (var category in categories.Values)
            {
                foreach (var googleProduct in category)
                {
                    if (googleProduct.name == name)
                        return googleProduct.product;
                }
            }
            return null;
        }
    }
}
