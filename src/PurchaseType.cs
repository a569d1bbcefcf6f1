/// <summary>
/// The in-app purchase kinds, of which NoADs is the only one.
/// </summary>
public enum PurchaseType
{
    NoADs
}
