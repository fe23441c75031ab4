/*
 * Runs the sandbox ship picker with three views chosen by viewState: the ship history held in
 * PersistentState, the .cfs files in the Favorites folder, and the .cfs files of installed
 * Workshop subscriptions. Selecting a ship stores it as currentBlueprint (and, for file views,
 * currentPath) and imports it into Global.Instance.playerShip; favoriting, renaming, deleting and
 * sharing act on that pair. The two file views share shipFiles and a paged list of UiSavedShip
 * entries whose clicks call SetCurrentBlueprint. Sharing is a Steam callback chain from Share to
 * OnCreateItemResult to OnSubmitItemUpdate, while Update resyncs buttons every frame.
 */
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class UiShipHistory : MonoBehaviour {

    /// <summary>
    /// Which view is showing; Update, Save and OnCreateItemResult branch on it, and only the three
    /// View methods change it.
    /// </summary>
    enum ViewState {
        history,
        savedShips,
        subscribedShips
    }

    public Button select;
    public Button historyViewButton;
    public Button savedShipViewButton;
    public Button subscribedShipsViewButton;
    public GameObject historyView;
    public Text notification;

    public Button saveButton;
    public Text saveButtonLabel;
    public Button shareButton;
    public Text shareButtonLabel;
    public Button browseButton; // view Workshop items
    public Button refreshButton;
    public Button prevShip;
    public Button nextShip;
    public Text position;
    public Text timestamp;
    public Text instructions;
    public Text noShipHistory;

    public GameObject savedShipView;
    public Transform savedShipList;
    public InputField nameEntry;
    public Button prevSavedShipSetButton;
    public Button nextSavedShipSetButton;
    public Text savedShipFilePath;
    public Text noSavedShips;
    public Text noSubscribedShips;
    public UiSavedShip savedShipPrefab;
    public Camera previewCamera;

    /// <summary>
    /// Set in Awake from Application.persistentDataPath; being static, every reader sees the last
    /// assigned value, and it is null before the first Awake.
    /// </summary>
    public static string savedShipDir;
    public static string shipExtension = ".cfs";
    public static string uploadDir;

    ViewState viewState;

    /// <summary>
    /// Same list object as PersistentState.Instance.shipHistory, assigned in ViewHistory, so edits
    /// to an entry can be persisted through SaveShipHistory; index is the shown entry and is
    /// clamped to 0..Count-1 by PrevShip and NextShip.
    /// </summary>
    List<ShipBlueprint> history;
    int index;

    /// <summary>
    /// Files behind the saved and subscribed pages; savedShipListStart is the first index of the
    /// shown page and savedShipPageSize its length.
    /// </summary>
    List<FileInfo> shipFiles = new List<FileInfo>();
    ShipBlueprint currentBlueprint;
    string currentPath;
    int savedShipListStart;
    int savedShipPageSize = 8;

    /// <summary>
    /// Throttle for held arrow keys in the history view: after a step, Update ignores the arrows
    /// until delayTime (0.1 s) has run down.
    /// </summary>
    float delayTimer;
    float delayTime = 0.1f;

    /// <summary>
    /// Cached from SteamManager.Initialized in OnEnable; the CallResult handlers below are only
    /// created when it was true.
    /// </summary>
    bool steamManagerInitialized;
    CallResult<CreateItemResult_t> createItemResult;
    CallResult<SubmitItemUpdateResult_t> submitItemUpdate;

    /// <summary>
    /// Favorites holds saved .cfs files; Upload is a scratch folder that Share recreates and
    /// OnSubmitItemUpdate deletes.
    /// </summary>
    private void Awake() {
        savedShipDir = Application.persistentDataPath + "/Favorites";
        uploadDir = Application.persistentDataPath + "/Upload";
    }

    /// <summary>
    /// Binds the Steam call results to their handlers on each enable; without Steam the Workshop
    /// tab button is hidden. Any leftover notification is hidden either way.
    /// </summary>
    private void OnEnable() {
        steamManagerInitialized = SteamManager.Initialized;
        if (steamManagerInitialized) {
            createItemResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
            submitItemUpdate = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdate);
        } else {
            subscribedShipsViewButton.gameObject.SetActive(false);
        }
        notification.gameObject.SetActive(false);
    }

    public void Share() {
        // A blueprint that already has a Workshop ID is only viewed: the overlay opens its page
        // and nothing is uploaded.
        if (currentBlueprint.publishedFileId != null) {
            var url = "steam://url/CommunityFilePage/" + currentBlueprint.publishedFileId.ToString();
            SteamFriends.ActivateGameOverlayToWebPage(url);
            print(url);
            return;
        }

        // CreateItem returns at once; the new item's ID arrives later in OnCreateItemResult, which
        // continues the upload.
        if (SteamManager.Initialized) {
            SteamAPICall_t steamAPICall = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
            createItemResult.Set(steamAPICall);
        }

        // Delete the upload folder first to keep things tidy
        if (Directory.Exists(uploadDir)) {
            Directory.Delete(uploadDir, true);
        }
        // Starting from an empty folder keeps files from earlier uploads out of the content that
        // OnCreateItemResult submits from it.
        Directory.CreateDirectory(uploadDir);

        notification.gameObject.SetActive(true);
        notification.text = "Uploading to Steam Workshop...";
        // Stays disabled until UploadFailed or OnSubmitItemUpdate re-enables it.
        shareButton.interactable = false;

        // The PNG goes to the blueprint's screenshot path, which OnCreateItemResult later passes
        // to SetItemPreview.
        StartCoroutine(WriteShipPreviewImage());
    }

    IEnumerator WriteShipPreviewImage() {

        // Waits for the end of the frame so previewCamera has finished rendering into its target
        // texture before pixels are copied.
        yield return new WaitForEndOfFrame();
        RenderTexture renderTexture = previewCamera.targetTexture;
        // ReadPixels copies from the active render texture, so the preview target is made active
        // for the read and cleared again afterwards.
        RenderTexture.active = renderTexture;
        Texture2D tex = new Texture2D(renderTexture.width, renderTexture.height);
        Rect rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
        tex.ReadPixels(rect, 0, 0);
        byte[] bytes = tex.EncodeToPNG();
        Destroy(tex);
        RenderTexture.active = null;

        File.WriteAllBytes(currentBlueprint.GetScreenshotPath(), bytes);
        print(currentBlueprint.GetScreenshotPath());
    }

    /// <summary>
    /// Second step of sharing: records the new item ID on the blueprint, saves copies carrying it,
    /// sets the item's metadata and submits the upload; an IO failure or a non-OK result goes to
    /// UploadFailed instead.
    /// </summary>
    void OnCreateItemResult(CreateItemResult_t result, bool bIOFailure) {
        if (bIOFailure) {
            print("OnCreateItemResult: IO Failure");
            UploadFailed();
            return;
        }

        PublishedFileId_t publishedFileId = result.m_nPublishedFileId;
        bool needsAgreement = result.m_bUserNeedsToAcceptWorkshopLegalAgreement;
        print("OnCreateItemResult: publishedFileId: " + publishedFileId);
        print("OnCreateItemResult: needsAgreement: " + needsAgreement);
        print("OnCreateItemResult: result.m_eResult: " + result.m_eResult);
        // Without an item there is no file ID to save and nothing to upload.
        if (result.m_eResult != EResult.k_EResultOK) {
            UploadFailed();
            return;
        }

        // Save the generated file ID, overwrite files that contain the old ID
        currentBlueprint.publishedFileId = publishedFileId.m_PublishedFileId;
        print(currentBlueprint.publishedFileId);
        // The upload folder gets the blueprint under its own file name, and this folder becomes
        // the item content below.
        SaveBlueprintToFile(currentBlueprint, true, uploadDir, currentBlueprint.GetFileName());
        // The ID is also written back where the ship came from: the file at currentPath in the
        // saved view, or the whole history in the history view, where currentBlueprint is the list
        // entry itself; in the subscribed view only the upload copy gets it.
        if (viewState == ViewState.savedShips) {
            SaveBlueprintToFile(currentBlueprint, true, System.IO.Path.GetDirectoryName(currentPath), System.IO.Path.GetFileName(currentPath));
        } else if (viewState == ViewState.history) {
            PersistentState.Instance.SaveShipHistory();
        }

        // Falls back to the file name without extension when customName is null or empty.
        string title = currentBlueprint.GetFileNameWithoutExtension();
        if (currentBlueprint.customName != null && currentBlueprint.customName != string.Empty) {
            title = currentBlueprint.customName;
        }

        // Set Workshop item metadata
        var updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), publishedFileId);
        SteamUGC.SetItemContent(updateHandle, uploadDir + "/");
        SteamUGC.SetItemTitle(updateHandle, title);
        SteamUGC.SetItemDescription(updateHandle, currentBlueprint.GetFileName());
        // The item is created private; the file name serves as its description and, on submit, as
        // the change note.
        SteamUGC.SetItemVisibility(updateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate);
        SteamUGC.SetItemPreview(updateHandle, currentBlueprint.GetScreenshotPath());

        // The outcome arrives in OnSubmitItemUpdate.
        var submitUpdateCall = SteamUGC.SubmitItemUpdate(updateHandle, currentBlueprint.GetFileName());
        submitItemUpdate.Set(submitUpdateCall);
        return;
    }

    /// <summary>
    /// Last step of sharing: clears the upload folder whether or not the submit worked, reports the
    /// result for three seconds, re-enables sharing and, when the blueprint has an ID, opens its
    /// Workshop page and tells Global a ship was shared.
    /// </summary>
    void OnSubmitItemUpdate(SubmitItemUpdateResult_t result, bool bIOFailure) {
        if (bIOFailure) {
            print("OnSubmitItemUpdate: IO Failure");
        } else {
            print("OnSubmitItemUpdate: result.m_eResult: " + result.m_eResult);
        }

        // Delete the upload folder
        if (Directory.Exists(uploadDir)) {
            Directory.Delete(uploadDir, true);
        }
        if (result.m_eResult == EResult.k_EResultOK) {
            notification.text = "Uploaded to Steam Workshop!";
        } else {
            notification.text = "Upload failed!";
        }
        // Invoke finds HideNotification by name, so renaming that method breaks the timeout.
        Invoke("HideNotification", 3f);
        shareButton.interactable = true;

        // Finally show the file in overlay
        if (currentBlueprint.publishedFileId != null) {
            var url = "steam://url/CommunityFilePage/" + currentBlueprint.publishedFileId.ToString();
            SteamFriends.ActivateGameOverlayToWebPage(url);
            print(url);

            Global.Instance.ShipWasShared();
        }
    }

    /// <summary>
    /// Used when the create step fails; the notification is already active from Share, so only its
    /// text changes before it hides after three seconds.
    /// </summary>
    void UploadFailed() {
        notification.text = "Upload failed!";
        Invoke("HideNotification", 3f);
        shareButton.interactable = true;
    }

    /// <summary>
    /// The history view is the starting view.
    /// </summary>
    void Start() {
        ViewHistory();
    }

    /// <summary>
    /// Per-frame UI sync; the history branch also handles arrow-key stepping and the position and
    /// timestamp labels.
    /// </summary>
    void Update() {
        if (viewState == ViewState.history) {
            // With 5 ships at index 0, Prev is off and Next on; at index 4 Next turns off, and the
            // arrow keys below only act on enabled buttons.
            prevShip.interactable = history != null && index > 0;
            nextShip.interactable = history != null && index < history.Count - 1;

            delayTimer = Mathf.Max(0, delayTimer - Time.deltaTime);

            if (delayTimer <= 0) {
                if (Input.GetKey(KeyCode.LeftArrow) && prevShip.interactable) {
                    PrevShip();
                    delayTimer = delayTime;
                } else if (Input.GetKey(KeyCode.RightArrow) && nextShip.interactable) {
                    NextShip();
                    delayTimer = delayTime;
                }
            }

            if (history != null) {
                // One-based for display: index 2 of a 10-ship history reads "Ship 3 of 10".
                position.text = "Ship " + (index + 1) + " of " + history.Count;
            } else {
                position.text = string.Empty;
            }
            // Guards an empty history, where even index 0 has no entry.
            if (history != null && history.Count > index) { 
                timestamp.text = history[index].creationTime.ToString();
            } else {
                timestamp.text = string.Empty;
            }
        } else if (viewState == ViewState.savedShips) {
            // In the saved view Global is told each frame whether the name field has focus.
            Global.Instance.inputFieldHasFocus = nameEntry.isFocused;
        }

        // Favorite toggling applies to history and saved ships only; sharing needs Steam and a
        // selected ship; browse and refresh belong to the subscribed view.
        saveButton.gameObject.SetActive(currentBlueprint != null && (viewState == ViewState.history || viewState == ViewState.savedShips));
        shareButton.gameObject.SetActive(steamManagerInitialized && currentBlueprint != null);
        browseButton.gameObject.SetActive(viewState == ViewState.subscribedShips);
        refreshButton.gameObject.SetActive(viewState == ViewState.subscribedShips);

        if (currentBlueprint != null) {
            // The label reflects whether a file exists at the blueprint's own GetFilePath, the
            // same test Save uses in the history view.
            saveButtonLabel.text = File.Exists(currentBlueprint.GetFilePath()) ? "Un-favorite" : "Favorite";
            if (steamManagerInitialized) {
                var uploaded = currentBlueprint.publishedFileId != null;
                shareButtonLabel.text = uploaded ? "View in Workshop" : "Share to Workshop";

                // In the subscribed view the share button is hidden unless the ship already has a
                // Workshop ID, so there it can only open the existing page.
                var show = true;
                if (viewState == ViewState.subscribedShips && !uploaded) {
                    show = false;
                }
                shareButton.gameObject.SetActive(show);
            }
        }
    }

    /// <summary>
    /// Steps back one entry, not below 0, and imports it into the player ship.
    /// </summary>
    public void PrevShip() {
        index = Mathf.Max(index - 1, 0);
        UpdatePlayerShip();
    }

    /// <summary>
    /// Steps forward one entry, capped at the last, and imports it.
    /// </summary>
    public void NextShip() {
        index = Mathf.Min(index + 1, history.Count - 1);
        UpdatePlayerShip();
    }

    // Called from input field in inspector
    public void NameEntry() {
        // Trims the typed name, stores it on the blueprint and overwrites the file at currentPath;
        // precondition: currentPath names a file, as in the saved view where the field is shown.
        nameEntry.text = nameEntry.text.Trim();
        currentBlueprint.customName = nameEntry.text;
        SaveBlueprintToFile(currentBlueprint, true, System.IO.Path.GetDirectoryName(currentPath), System.IO.Path.GetFileName(currentPath));
    }

    /// <summary>
    /// Deletes the selected file, then reloads the saved view, which selects the top remaining file
    /// or clears the ship.
    /// </summary>
    public void DeleteSavedShip() {
        File.Delete(currentPath);
        ViewSavedShips();
    }

    public void Save() {
        // Every ship in the saved view is a favorite, so the button un-favorites: the file at
        // currentPath is deleted and the list reloaded.
        if (viewState == ViewState.savedShips) {
            File.Delete(currentPath);
            ViewSavedShips();
        } else if (viewState == ViewState.history) {
            // In the history view the blueprint's GetFilePath decides: an existing file is
            // deleted, otherwise the blueprint is written into Favorites under its default file
            // name.
            var blueprint = history[index];
            var path = blueprint.GetFilePath();
            // Save file unless it already exists
            if (File.Exists(path)) {
                File.Delete(path);
            } else {
                // The notification only appears when a file was actually written.
                var success = SaveBlueprintToFile(blueprint);
                if (success) {
                    notification.gameObject.SetActive(true);
                    notification.text = "Saved to Favorites!";
                    Invoke("HideNotification", 3f);
                }
            }
        }
    }

    void HideNotification() {
        notification.gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes blueprint.WriteToString() to dir/filename and returns true, or returns false without
    /// writing when the file exists and overwrite is false. dir defaults to savedShipDir and is
    /// created when missing; a null or empty filename becomes blueprint.GetFileName(). For example,
    /// Save's default call for a ship whose file already exists writes nothing and returns false.
    /// </summary>
    bool SaveBlueprintToFile(ShipBlueprint blueprint, bool overwrite = false, string dir = null, string filename = null) {
        // Save ship configuration to this device
        if (dir == null) {
            dir = savedShipDir;
        }
        if (!Directory.Exists(dir)) {
            Directory.CreateDirectory(dir);
        }
        if (filename == null || filename == string.Empty) {
            filename = blueprint.GetFileName();
        }
        var path = dir + "/" + filename;
        if (!File.Exists(path) || overwrite) {
            File.WriteAllText(path, blueprint.WriteToString());
            return true;
        }
        return false;
    }

    public void ViewHistory() {
        viewState = ViewState.history;
        // The active tab is marked by scaling its button to 1.25 while the other two return to
        // normal size.
        historyViewButton.transform.localScale = new Vector3(1.25f, 1.25f, 1);
        savedShipViewButton.transform.localScale = Vector3.one;
        subscribedShipsViewButton.transform.localScale = Vector3.one;

        savedShipView.SetActive(false);
        savedShipList.gameObject.SetActive(false);
        noSavedShips.gameObject.SetActive(false);
        noSubscribedShips.gameObject.SetActive(false);

        // Reread on every switch, so the view follows whatever list PersistentState holds now.
        history = PersistentState.Instance.shipHistory;

        var hasShipHistory = history != null && history.Count >= 1;
        if (hasShipHistory) {
            // Starts on the last entry of the list; with no history the player ship is emptied
            // instead.
            index = history.Count - 1; //clamps automatically
            UpdatePlayerShip();
        } else {
            UnsetCurrentBlueprint();
        }
        historyView.SetActive(hasShipHistory);
        noShipHistory.gameObject.SetActive(!hasShipHistory);
        select.interactable = hasShipHistory;
        savedShipFilePath.gameObject.SetActive(false);

        // The count in the text comes from PersistentState.shipHistoryLimit.
        instructions.text = "Welcome to the Sandbox! Here, you can play endlessly with your past ship designs.\n\nThe last " + PersistentState.shipHistoryLimit + " ship designs are shown here.\n\nFavorite a ship to keep it permanently. Favorited ships can be shared with other players.";
    }

    /// <summary>
    /// Switches to the Favorites view: lists the .cfs files there, newest write first, resets to
    /// the first page and auto-selects the top file, or clears the ship when none exist.
    /// </summary>
    public void ViewSavedShips() {
        viewState = ViewState.savedShips;
        savedShipViewButton.transform.localScale = new Vector3(1.25f, 1.25f, 1);
        historyViewButton.transform.localScale = Vector3.one;
        subscribedShipsViewButton.transform.localScale = Vector3.one;

        historyView.SetActive(false);
        noShipHistory.gameObject.SetActive(false);
        noSubscribedShips.gameObject.SetActive(false);
        nameEntry.gameObject.SetActive(true);
        
        var hasSavedShips = false;
        // Created when missing, so a first visit shows the empty-folder message instead of failing
        // to list.
        string path = savedShipDir;
        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
        var directoryInfo = new DirectoryInfo(path);
        shipFiles = directoryInfo.GetFiles("*" + shipExtension).OrderByDescending(f => f.LastWriteTime).ToList(); //list of all files in savedShipDir with shipExtension filetype, sorted by save time
        hasSavedShips = shipFiles.Count > 0;
        savedShipView.SetActive(hasSavedShips);
        savedShipList.gameObject.SetActive(hasSavedShips);
        noSavedShips.gameObject.SetActive(!hasSavedShips);
        select.interactable = hasSavedShips;

        // Show a page of saved ships
        savedShipListStart = 0;
        if (hasSavedShips) {
            RefreshSavedShipList();
        } else {
            UnsetCurrentBlueprint();
        }

        // Update instructions
        if (steamManagerInitialized) {
            // Workshop sharing is only mentioned when Steam is available.
            instructions.text = "Any ships (.cfs files) in the Favorites folder can be used in the Sandbox. Share your favorite ships with other players!\n\n1) Share via Steam Workshop, or...\n\n2) Share a .cfs file directly, via your preferred file-sharing method.";
        } else {
            instructions.text = "Any ships (.cfs files) in the Favorites folder can be used in the Sandbox.\n\nShare your favorite ships with other players via your preferred file-sharing method!";
        }
    }

    /// <summary>
    /// Switches to the Workshop view, rebuilding shipFiles from the .cfs files in each installed
    /// subscription's folder.
    /// </summary>
    public void ViewSubscribedShips() {
        viewState = ViewState.subscribedShips;
        subscribedShipsViewButton.transform.localScale = new Vector3(1.25f, 1.25f, 1);
        savedShipViewButton.transform.localScale = Vector3.one;
        historyViewButton.transform.localScale = Vector3.one;

        // Unlike the saved view, the list area is shown even when nothing is found, and the name
        // field is hidden.
        savedShipView.SetActive(true);
        savedShipList.gameObject.SetActive(true);
        historyView.SetActive(false);
        noShipHistory.gameObject.SetActive(false);
        noSavedShips.gameObject.SetActive(false);
        nameEntry.gameObject.SetActive(false);

        // Check all our Workshop items
        uint numSubscribed = SteamUGC.GetNumSubscribedItems();
        // The subscription count sizes the ID array that GetSubscribedItems fills.
        PublishedFileId_t[] subscribedIDs = new PublishedFileId_t[numSubscribed];
        SteamUGC.GetSubscribedItems(subscribedIDs, numSubscribed);
        shipFiles.Clear();

        ulong sizeOnDisk;
        string installFolder;
        uint punTimeStamp;
        foreach (var id in subscribedIDs) {
            // 260 is the buffer length for installFolder; items for which this returns false are
            // skipped, as are folders that no longer exist.
            bool success = SteamUGC.GetItemInstallInfo(id, out sizeOnDisk, out installFolder, 260, out punTimeStamp);
            print(success + ", " + installFolder + ", " + sizeOnDisk + ", " + punTimeStamp);

            if (success) {
                var directoryInfo = new DirectoryInfo(installFolder);
                if (directoryInfo.Exists) {
                    // Files are sorted newest-first within each folder, and folders are appended
                    // in the order GetSubscribedItems returned them.
                    var sortedShipFiles = directoryInfo.GetFiles("*" + shipExtension).OrderByDescending(f => f.LastWriteTime).ToArray(); //list of all files in installFolder with shipExtension filetype, sorted by save time
                    shipFiles.AddRange(sortedShipFiles);
                }
            }
        }

        var hasSubscribedShips = shipFiles.Count > 0;
        noSubscribedShips.gameObject.SetActive(!hasSubscribedShips);
        select.interactable = hasSubscribedShips;

        // Reverse the order to put the most recently added item at the top (assuming internal calls to SteamUGC use order of subscription)
        if (hasSubscribedShips) {
            // Reverse flips the whole list, both folder order and order within each folder:
            // folders A then B holding [a1, a2] and [b1, b2] become [b2, b1, a2, a1].
            shipFiles.Reverse();
        } else {
            UnsetCurrentBlueprint();
            shareButton.gameObject.SetActive(false);
            savedShipFilePath.gameObject.SetActive(false);
        }

        // Show a page of saved ships
        savedShipListStart = 0;
        // Called even when empty: with no files the page end is -1, no entries are made and both
        // page buttons are disabled.
        RefreshSavedShipList();

        instructions.text = "Any ships you subscribe to via Steam Workshop will appear here.";
    }

    public void RefreshSavedShipList() {
        // Wipe current saved ships from the displayed list
        var savedShips = savedShipList.GetComponentsInChildren<UiSavedShip>();
        // Old entries are destroyed first; Destroy takes effect at the end of the frame.
        foreach (var s in savedShips) {
            Destroy(s.gameObject);
        }

        // Show a page of saved ships
        var end = Mathf.Min(savedShipListStart + savedShipPageSize - 1, shipFiles.Count - 1);
        // end is inclusive: with 20 files and start 16, end = min(16 + 8 - 1, 19) = 19, so files
        // 16 to 19 are shown and Next is disabled.
        for (int i = savedShipListStart; i <= end; i++) {
            var info = shipFiles[i];
            var newUiSavedShip = Instantiate(savedShipPrefab) as UiSavedShip;
            newUiSavedShip.transform.SetParent(savedShipList, false);
            newUiSavedShip.file = info.FullName;
            newUiSavedShip.uiShipHistory = this;
            // Only file 0 auto-selects, so only the first page picks a ship by itself; on later
            // pages the previous selection stays until a click.
            if (i == 0) { // auto-select first ship in list
                newUiSavedShip.startClicked = true;
            }
        }
        prevSavedShipSetButton.interactable = savedShipListStart > 0;
        nextSavedShipSetButton.interactable = end < shipFiles.Count - 1;
    }

    /// <summary>
    /// Moves back one page, not below 0.
    /// </summary>
    public void PrevSavedShipSet() {
        savedShipListStart = Mathf.Max(savedShipListStart - savedShipPageSize, 0);
        RefreshSavedShipList();
    }

    /// <summary>
    /// Moves forward one page, capped at the last index: with 10 files, start 0 becomes 8 and the
    /// page shows files 8 and 9.
    /// </summary>
    public void NextSavedShipSet() {
        savedShipListStart = Mathf.Min(savedShipListStart + savedShipPageSize, shipFiles.Count - 1);
        RefreshSavedShipList();
    }

    /// <summary>
    /// Called by UiSavedShip entries: records the ship and its file path for rename, delete and
    /// share, fills the name field and path label, and imports the ship into the player ship.
    /// </summary>
    public void SetCurrentBlueprint(ShipBlueprint blueprint, string path = null) {
        currentBlueprint = blueprint;
        currentPath = path;
        nameEntry.text = currentBlueprint.customName != null ? currentBlueprint.customName : string.Empty;
        savedShipFilePath.gameObject.SetActive(true);
        savedShipFilePath.text = path != null ? path : string.Empty;
        Global.Instance.playerShip.ImportFromBlueprint(blueprint);
    }

    /// <summary>
    /// Clears the selection and removes everything from the player ship's root; used whenever a
    /// view has no ship to show.
    /// </summary>
    public void UnsetCurrentBlueprint() {
        currentBlueprint = null;
        currentPath = null;
        Global.Instance.playerShip.RemoveAllFromRoot();
    }

    /// <summary>
    /// History selection: sets currentBlueprint to the entry at index and imports it; currentPath
    /// is left as it was.
    /// </summary>
    void UpdatePlayerShip() {
        currentBlueprint = history[index];
        Global.Instance.playerShip.ImportFromBlueprint(currentBlueprint);
    }

    // Called from script
    public void OnSavedShipPathClick() {
        // File.Exists is false for a null path, so with no file-backed selection the Favorites
        // folder opens instead.
        if (File.Exists(currentPath)) {
            OpenInFileBrowser.Open(currentPath);
        } else {
            OpenInFileBrowser.Open(savedShipDir);
        }
    }

    // Called from sandbox option menu
    public void BrowseWorkshop() {
        // Opens this app's Workshop page in the Steam overlay, keyed by the app ID.
        var url = "steam://url/SteamWorkshopPage/" + SteamUtils.GetAppID().ToString();
        SteamFriends.ActivateGameOverlayToWebPage(url);
        print(url);
    }
}
