using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the vehicle shop: a title and a horizontal list of vehicle tiles.
/// </summary>
public class VehicleCategory : MonoBehaviour
{
    public VehicleShopScreen popup;
    public ToggleGroup group;
    public LocalizedText nameLabel;
    public ScrollRect scroller;
    public GameObject itemPrefab;

    private List<VehicleItem> _items = new List<VehicleItem>();

    public void AddItem(VehicleEntry entry)
    {
        var item = Instantiate(itemPrefab).GetComponent<VehicleItem>();
        item.transform.SetParent(scroller.transform);
        item.gameObject.SetActive(true);
        item.SetEntry(entry);
        _items.Add(item);
    }

    public bool HasNewItems()
    {
        return _items.Any(i => VehicleDatabase.instance.IsNewItem(i.id));
    }

    public void UpdateItems()
    {
        foreach (var item in _items)
        {
            item.UpdateItem();
        }
    }

    /// <summary>
    /// Pins the tiles to the row's start every frame until it is stopped by name.
    /// </summary>
    IEnumerator StayInPlace()
    {
        while (true)
        {
            var content = (RectTransform)scroller.transform;
            content.anchoredPosition = new Vector2(0, content.anchoredPosition.y);
            yield return new WaitForEndOfFrame();
        }
    }
}
