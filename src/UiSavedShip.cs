/*
 * One entry in the saved-ship list: Start reads the blueprint from the file path set right after
 * instantiation, and a click passes that blueprint and path to uiShipHistory.SetCurrentBlueprint;
 * startClicked makes the entry select itself once loaded.
 */
using UnityEngine.SceneManagement;
using UnityEngine.UI; 
using System.IO;
using UnityEngine;

public class UiSavedShip : MonoBehaviour {

    public Button button;
    public Text buttonLabel;

    [HideInInspector]
    public UiShipHistory uiShipHistory;
    [HideInInspector]
    public string file;
    [HideInInspector]
    public bool startClicked; // flag for clicking this button at start

    private ShipBlueprint blueprint;

    void Awake() {
        button.onClick.AddListener(() => Click());
    }

    void Start() {
        var blueprintText = File.ReadAllText(file);
        blueprint = new ShipBlueprint();
        blueprint.ReadFromString(blueprintText);

        if (startClicked) {
            Click();
        }
    }

    void Update() {
        // Refreshed every frame, so a rename of the shared blueprint shows at once; an empty name
        // shows "Unnamed".
        if (blueprint.customName != string.Empty) {
            buttonLabel.text = blueprint.customName;
        } else {
            buttonLabel.text = "Unnamed";
        }
    }

    void Click() {
        uiShipHistory.SetCurrentBlueprint(blueprint, file);
    }
}
