using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One vehicle tile of a shop category.
/// </summary>
public class VehicleItem : MonoBehaviour
{
    public string id;
    public Image image;
    public Toggle toggle;
    public GameObject newBadge;
    public GameObject lockIcon;

    public void SetEntry(VehicleEntry entry)
    {
        id = entry.id;
        image.sprite = Resources.Load<Sprite>("Vehicles/" + entry.id);
    }

    /// <summary>
    /// Shows whether the vehicle is new to the player and marks it seen.
    /// </summary>
    public void UpdateItem()
    {
        newBadge.SetActive(VehicleDatabase.instance.IsNewItem(id));
        toggle.isOn = ParseManager.user.GetSelectedVehicle() == id;
        VehicleDatabase.instance.SetItemSeen(id);
    }

    public void OnPurchaseCompleted()
    {
        lockIcon.SetActive(false);
    }
}
