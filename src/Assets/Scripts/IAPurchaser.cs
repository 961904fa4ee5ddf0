/*
 * Starts a store purchase for a product id and turns the store's success and failure callbacks,
 * which pass the id back, into the caller's argument-less actions.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPurchaser : MonoBehaviour
{
	public static string PRODUCT_HAIRBAND = "com.example.godongo.hairband";
	public static string PRODUCT_GOLDPACK1 = "com.example.godongo.goldpack1";
	public static string PRODUCT_GOLDPACK2 = "com.example.godongo.goldpack2";

	public void BuyProductID(string productId, System.Action onPurchased, System.Action onFailed)
	{
		Store.Purchase(productId, id => onPurchased(), id => onFailed());
	}
}
