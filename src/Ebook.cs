/// <summary>
/// The e-book sold in the store: for sale once the store is connected, when this theme has one and
/// it is not bought yet.
/// </summary>
public class Ebook : Singleton<Ebook>
{
    private const string EbookProductID = "ebook1";

    private bool ebookAvailableForPurchase;

    public bool EbookAvailableForPurchase
    {
        get { return ebookAvailableForPurchase; }
    }

    public void OnConnectFinished(bool isSuccess)
    {
        ebookAvailableForPurchase = isSuccess && SettingsTheme.IsEbookAvailable && !IapStore.Instance.IsProductPurchased(EbookProductID);
    }

    public void OnPurchaseFinished(string productID, bool isSuccess)
    {
        if (productID == EbookProductID && isSuccess)
        {
            ebookAvailableForPurchase = false;
        }
    }
}
