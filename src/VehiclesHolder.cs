using UnityEngine;

/// <summary>
/// Gives the sprites kept under ResourcesPath by their file names.
/// </summary>
public class VehiclesHolder : MonoBehaviour
{
    public string ResourcesPath;

    public Sprite GetSpriteByName(string name)
    {
        return Resources.Load<Sprite>(ResourcesPath + name);
    }
}
