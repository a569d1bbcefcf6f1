/*
 * Popup that builds the vehicle shop as a vertical list of category rows taken from
 * VehicleDatabase. Show adds one row per category and reorders the rows. It then pins the list's
 * vertical position and disables all scrolling while the popup animates in. OnShowComplete stops
 * the pinning and turns scrolling back on. Hiding reports the count of new items to the map.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class VehicleShopScreen : Popup
{
	public GameObject categoryPrefab;
	
	public GridLayoutGroup list;
	public ToggleGroup group;
	
	public List<VehicleCategory> categories;

	public VehicleDatabase vehiclesData;

    public ScrollRect scroller;

    public string[] categoryOrder;

    void Update() {
    }

    public void AddCategory(string nameStringId, VehicleEntry[] entries)
    {
	    var newCategory = Instantiate(categoryPrefab);
		var category = newCategory.GetComponent<VehicleCategory>();

	    if (newCategory == null || category == null)
		    return;

        // Grows the list to fit one more row plus spacing: with 2 rows, 300 cell height and 20
        // spacing, 3 * 300 + 6 * 20 = 1020. It never shrinks.
        float newHeight = (categories.Count + 1) * list.cellSize.y + (categories.Count + 4) * list.spacing.y;
        if (((RectTransform)this.list.transform).rect.height < newHeight) {
            ((RectTransform)this.list.transform).sizeDelta = new Vector2(((RectTransform)this.list.transform).sizeDelta.x,
                                                                         newHeight);
        }
	    newCategory.transform.SetParent(list.transform);
		newCategory.transform.SetAsLastSibling();
		newCategory.transform.localScale = Vector3.one;
		
		category.popup = this;
	    category.group = group;

        category.GetComponentInChildren<ScrollRectEx>().parent = scroller.transform as RectTransform;
        
	    categories.Add(category);
	    category.nameLabel.text = nameStringId;

	    for (int i = 0; i < entries.Length; ++i)
	    {
		    category.AddItem(entries[i]);
	    }
    }

	public override void Show(bool showBlackout) {
        scroller.enabled = false;
        if (vehiclesData == null) {
            vehiclesData = FindObjectOfType<VehicleDatabase>();
        }

        var categoryNames = vehiclesData.GetCategories();
        var categoryStringIds = vehiclesData.GetCategoryStringIds();

        for (int i = 0; i < categoryStringIds.Length; i++) {
            // categoryNames and categoryStringIds are read by the same index, so they must line
            // up, and categoryNames must be at least as long.
            var vehicles = vehiclesData.GetVehiclesForCategory(categoryNames[i]);
            AddCategory(categoryStringIds[i], vehicles);
        }

        // Each category whose label text matches an entry is moved to the end in turn, so an order
        // of "A", "B" leaves the rows ending in A, B.
        for (int i = 0; i < categoryOrder.Length; i++) {
            for (int j = 0; j < categories.Count; j++) {
                if (categories[j].nameLabel.TextComponent.text == categoryOrder[i]) {
                    categories[j].transform.SetAsLastSibling();
                }
            }
        }

        // Rows with new items then move to the front, so the last such row in the list ends up
        // first.
        for (int i = 0; i < categories.Count; i++) {
            if (categories[i].HasNewItems()) {
                categories[i].transform.SetAsFirstSibling();
            }
            categories[i].UpdateItems();
        }

        base.Show(showBlackout);

        // Started by name so that StopCoroutine with the same name in OnShowComplete can stop it.
        StartCoroutine("StayInPlace");

        for (int i = 0; i < categories.Count; i++) {
            categories[i].scroller.enabled = false;
            categories[i].StartCoroutine("StayInPlace");
        }
	}

    protected override void OnShowComplete() {
        scroller.enabled = true;

        base.OnShowComplete();
        StopCoroutine("StayInPlace");

        for (int i = 0; i < categories.Count; i++) {
            categories[i].StopCoroutine("StayInPlace");
            categories[i].scroller.enabled = true;
        }

    }

    protected IEnumerator StayInPlace() {

        // Pins the list's y to 0 at the end of every frame until stopped, so the list cannot drift
        // while scrolling is off.
        while (true) {
            ((RectTransform)list.transform).anchoredPosition = new Vector2(
                ((RectTransform)list.transform).anchoredPosition.x,
                0
            );
            yield return new WaitForEndOfFrame();
        }
    }

    public override void Hide() {
        FindObjectOfType<MapLogic>().ShowShopNewItems(vehiclesData.NewItemsCount());
        base.Hide();
    }

    public void OnPurchaseComplete(string vehicleId) {
        var items = GetComponentsInChildren<VehicleItem>();
        foreach (var item in items) {
            // Only the first active item with the id is notified.
            if (item.id == vehicleId) {
                item.OnPurchaseCompleted();
                break;
            }
        }
    }
}
