using System.Net.NetworkInformation;

/// <summary>
/// Whether this device can reach the network.
/// </summary>
public static class WiFiChecker
{
    public static bool isReady = NetworkInterface.GetIsNetworkAvailable();

    public static void CheckConnection()
    {
        isReady = NetworkInterface.GetIsNetworkAvailable();
    }
}
