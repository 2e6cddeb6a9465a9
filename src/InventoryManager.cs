using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the names of the items the player has; a continued game starts with the items the save
/// recorded.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    public static InventoryManager instance;

    [Header("所持アイテム")]
    public List<string> items = new List<string>();

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Start runs after every Awake, so GameDataManager has loaded the save by now.
        if (GameDataManager.instance != null && GameDataManager.instance.LoadedGameData != null)
        {
            items = new List<string>(GameDataManager.instance.LoadedGameData.inventoryItems);
        }
    }

    public void AddItem(string itemName)
    {
        items.Add(itemName);
        Debug.Log("アイテムを入手しました: " + itemName);
    }
}
