/*
 * Keeps one GameData record for the session and reads and writes it as indented JSON in
 * savedata.json under Application.persistentDataPath. The first instance survives scene loads and
 * loads the file at startup, or starts fresh data if no file exists. Later instances destroy
 * themselves. Other scripts query and mark puzzle boxes, hints, the opening event and the catch
 * count in memory. SaveGame also copies in the player's transform and inventory before writing,
 * and each catch is written to disk at once.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

// JSON形式で保存するデータに必要な項目をすべて含んだデータクラスの定義
[System.Serializable]
public class GameData
{
    /// <summary>
    /// JsonUtility serializes these public fields by name, and Vector3 and Quaternion are written
    /// as their components.
    /// </summary>
    public Vector3 playerPosition;
    public Quaternion playerRotation;
    public List<string> inventoryItems;
    public string memoText;
    public bool openingEventFinished;
    public int timesCaught;
    /// <summary>
    /// These lists act as sets: callers check Contains before adding, so each id appears at most
    /// once. Lookups are linear in the list length.
    /// </summary>
    public List<string> openedPuzzleBoxIds;

    // 「ヒント表示済みリスト」を記憶する項目
    public List<string> triggeredHintIds;

    /// <summary>
    /// Every list starts empty and every value starts at a neutral default, so a new game has
    /// nothing opened, no hints, zero catches and the opening event pending.
    /// </summary>
    public GameData()
    {
        playerPosition = Vector3.zero;
        playerRotation = Quaternion.identity;
        inventoryItems = new List<string>();
        memoText = "";
        openingEventFinished = false;
        timesCaught = 0;
        openedPuzzleBoxIds = new List<string>();

        triggeredHintIds = new List<string>();
    }
}

public class GameDataManager : MonoBehaviour
{
    public static GameDataManager instance;

    /// <summary>
    /// This is a read-only view of the current record. NewGame and LoadGame replace the object
    /// entirely, so a reference taken earlier keeps pointing at the old one.
    /// </summary>
    public GameData LoadedGameData
    {
        get { return gameData; }
    }

    private GameData gameData;
    private string saveFilePath;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A later duplicate is destroyed and returns before loading, so the surviving
            // instance's in-memory data is not overwritten from disk.
            Destroy(gameObject);
            return;
        }
        saveFilePath = Path.Combine(Application.persistentDataPath, "savedata.json");
        LoadGame();
    }

    public void MarkPuzzleBoxAsOpened(string id)
    {
        // Unlike the other mark methods, this one creates fresh data when none exists instead of
        // ignoring the call.
        if (gameData == null) { gameData = new GameData(); }
        if (!gameData.openedPuzzleBoxIds.Contains(id))
        {
            gameData.openedPuzzleBoxIds.Add(id);
        }
    }
    public bool IsPuzzleBoxOpened(string id)
    {
        if (gameData == null) { return false; }
        return gameData.openedPuzzleBoxIds.Contains(id);
    }
    public void MarkOpeningEventAsFinished()
    {
        if (gameData != null)
        {
            gameData.openingEventFinished = true;
        }
    }
    public bool IsOpeningEventFinished()
    {
        if (gameData == null) { return false; }
        return gameData.openingEventFinished;
    }
    public void NewGame()
    {
        // This replaces the record in memory only, and the file keeps the old save until SaveGame
        // runs.
        gameData = new GameData();
        gameData.openingEventFinished = false;
        Debug.Log("新しいゲームデータを作成しました (メモリ上)。");
    }

    public void SaveGame()
    {
        if (gameData != null)
        {
            // The scene is searched for the player on each save. If none is found, the previously
            // stored position and rotation are written unchanged.
            PlayerController player = FindFirstObjectByType<PlayerController>();
            if (player != null)
            {
                gameData.playerPosition = player.transform.position;
                gameData.playerRotation = player.transform.rotation;
                Debug.Log("プレイヤーの位置情報をGameDataに保存しました。");
            }
            if (InventoryManager.instance != null)
            {
                // The inventory is copied into a new list so that later pickups do not alter the
                // stored snapshot before the next save.
                gameData.inventoryItems = new List<string>(InventoryManager.instance.items);
                Debug.Log("インベントリ情報をGameDataに保存しました。");
            }
        }
        string jsonData = JsonUtility.ToJson(gameData, true);
        // The whole file is overwritten on each save.
        File.WriteAllText(saveFilePath, jsonData);
        Debug.Log("セーブが完了しました。パス: " + saveFilePath);
    }

    public void LoadGame()
    {
        if (File.Exists(saveFilePath))
        {
            string dataToLoad = File.ReadAllText(saveFilePath);
            gameData = JsonUtility.FromJson<GameData>(dataToLoad);
            Debug.Log("ロードが完了しました。");
        }
        else
        {
            Debug.Log("セーブファイルが見つかりません。新しいゲームデータを作成します。");
            gameData = new GameData();
        }
    }

    public void IncrementTimesCaught()
    {
        if (gameData != null)
        {
            // The count is persisted immediately through SaveGame, which also overwrites the
            // stored position and inventory with their current values.
            gameData.timesCaught++;
            Debug.Log("捕獲回数: " + gameData.timesCaught);
            SaveGame();
        }
    }
    public int GetTimesCaught()
    {
        if (gameData != null) { return gameData.timesCaught; }
        return 0;
    }
    public void ResetTimesCaught()
    {
        if (gameData != null)
        {
            // The reset stays in memory only until the next save.
            gameData.timesCaught = 0;
        }
    }

    public void MarkHintAsTriggered(string id)
    {
        if (gameData != null && !gameData.triggeredHintIds.Contains(id))
        {
            gameData.triggeredHintIds.Add(id);
        }
    }

    public bool IsHintTriggered(string id)
    {
        return gameData != null && gameData.triggeredHintIds.Contains(id);
    }
}
