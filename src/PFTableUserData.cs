using Parse;

/// <summary>
/// A user-data row known only by its object id.
/// </summary>
public class PFTableUserData
{
    public ParseObject BaseObject { get; private set; }

    public PFTableUserData(string objectId)
    {
        BaseObject = ParseObject.CreateWithoutData(BackendManager.USER_DATA_TABLE_KEY, objectId);
    }
}
