/*
 * Registers `Challenge` as a Parse subclass at `Awake` and raises `IsInitialized` for other code
 * to check.
 */
using UnityEngine;
using Parse;

public class ExtraParseInitialization : MonoBehaviour
{
    void Awake()
    {
        ParseObject.RegisterSubclass<Challenge>();
        IsInitialized = true;
    }

    public static bool IsInitialized = false;
}
