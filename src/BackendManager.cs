/// <summary>
/// Names of the backend's tables.
/// </summary>
public static class BackendManager
{
    public const string USER_DATA_TABLE_KEY = "UserData";
}
