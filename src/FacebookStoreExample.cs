/*
 * Draws a debug panel for trying Facebook login and store purchases, subscribed to
 * DebugViewManager.OnDebugView for the object's lifetime. Each draw can toggle the store section,
 * query products, initialize, log in, process or restore payments, and buy any queried product.
 */
using UnityEngine;
using Facebook.Unity;

public class FacebookStoreExample : MonoBehaviour
{

    #region Unity lifecycle

    void Awake()
    {
        DebugViewManager.OnDebugView += OnDebugView;
    }

    void OnDestroy()
    {
        // Unsubscribing stops the static event from calling into a destroyed object.
        DebugViewManager.OnDebugView -= OnDebugView;
    }

    #endregion

    #region Facebook callback handlers

    void OnLoginCompleted(ILoginResult result)
    {
        if (result.Error != null || !FB.IsLoggedIn)
        {
            return;
        }
    }

    #endregion  
    
    #region IAP interfaces

    private bool showStoreOptions;
    /// <summary>
    /// Stays null until QueryForProducts calls back, so no purchase buttons appear before then.
    /// </summary>
    private IAPProduct[] products = null;
    private string[] productIds = new string[] { "product_one", "product_two", "product_three", "product_four" };

    #endregion

    #region Debug

    void OnDebugView()
    {
        if (GUILayout.Button(showStoreOptions ? "Hide Store Options" : "Show Store Options"))
        {
            showStoreOptions = !showStoreOptions;
        }

        if (showStoreOptions)
        {
            if (GUILayout.Button("Get Products"))
            {
                FacebookStoreManager.Instance.QueryForProducts(productIds, (confirmedProducts) =>
                    {
                        products = confirmedProducts;
                    });
            }

            // GUI.enabled gates later buttons: Initialize only before init, Login only between
            // init and login, payment buttons only after init.
            GUI.enabled = !FB.IsInitialized;
            if (GUILayout.Button("Initialize Facebook"))
            {
                FB.Init(
                    () =>
                    {

                    });
            }

            GUI.enabled = FB.IsInitialized && !FB.IsLoggedIn;
            if (GUILayout.Button("Login"))
            {
                FB.LogInWithReadPermissions(new string[] { "email" }, OnLoginCompleted);
            }

            GUI.enabled = FB.IsInitialized;
            if (GUILayout.Button("Process Pending Transactions"))
            {
                FacebookStoreManager.Instance.ProcessPendingPayments();
            }

            if (GUILayout.Button("Restore Transactions"))
            {
                FacebookStoreManager.Instance.RestorePayments();
            }

            if (products != null)
            {
                foreach (IAPProduct p in products)
                {
                    // Example: a price of 4.99 formatted with 00.00 shows as 04.99, then the
                    // currency code.
                    if (GUILayout.Button(string.Format("Purchase {0}({1:00.00}{2})", p.title, p.price, p.currencyCode)))
                    {
                        FacebookStoreManager.Instance.Purchase(p.productId, 1);
                    }
                }
            }

            // Resets enabled so GUI drawn after this handler isn't greyed out.
            GUI.enabled = true;
        }
    }

    #endregion
}
