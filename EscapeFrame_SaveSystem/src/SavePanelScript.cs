/*
 * Autosave panel. Every 0.15 s it refreshes the current level name and colours the autosave toggle
 * text green when autosave is on and red when it is off. Its buttons switch autosave on or off and
 * load saves. They can load the AutoSave slot for the current level or the WristSave slot for the
 * active scene. Each load happens only when the save plugin reports the file as valid.
 */
using WELTERIX.BepInPlug.SaveLevelSystem;
using EF.Essential.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SavePanelScript : MonoBehaviour {
	public Text LevelName;
	public Text ToggleAutoSaveButtonText;
	private float timer = 0;
	private float Frequency = 0.15f;

	void Start() {
		LevelName.text = WorldInteraction.GetInstance().GetCurrentLevelName();
	}
	void Update() {
		timer += Time.deltaTime;
		// Polls every 0.15 s rather than every frame; subtracting Frequency keeps the leftover time
		// so the period doesn't drift.
		if (timer > Frequency)	{
			LevelName.text = WorldInteraction.GetInstance().GetCurrentLevelName();
			ToggleAutoSaveButtonText.color = SaveLevelSystemPlugin.GetAutoSaveStat() == false ? Color.red : Color.green;
			timer -= Frequency;
		}
	}
	/// <summary>
	/// Flips autosave to the opposite state. The two calls differ only in their first two flags,
	/// and every other argument is the same.
	/// </summary>
	public void toggleautosave()	{
		if (SaveLevelSystemPlugin.GetAutoSaveStat())
			SaveLevelSystemPlugin.SetAutoSaveProperty(false, false, false, 10, "SystemDebug", "DefaultProfile", WorldInteraction.GetInstance().GetCurrentLevelName(), "AutoSave", true, true, 4000f);
		else
			SaveLevelSystemPlugin.SetAutoSaveProperty(true, true, false, 10, "SystemDebug", "DefaultProfile", WorldInteraction.GetInstance().GetCurrentLevelName(), "AutoSave", true, true, 4000f);
	}
	public void readautosave()	{
		string SavedFilePath = "";
		if (SaveLevelSystemPlugin.IsSavedFileValid("SystemDebug", "DefaultProfile", WorldInteraction.GetInstance().GetCurrentLevelName(), "AutoSave", out SavedFilePath))
			SaveLevelSystemPlugin.ReadObjects("SystemDebug", "DefaultProfile", WorldInteraction.GetInstance().GetCurrentLevelName(), "AutoSave");
	}
	public void readoldfile()	{
		string SavedFilePath = "";
		// This uses the Unity active scene name as the level key, not WorldInteraction's level
		// name.
		if (SaveLevelSystemPlugin.IsSavedFileValid("SystemDebug", "DefaultProfile", SceneManager.GetActiveScene().name, "WristSave", out SavedFilePath))
			SaveLevelSystemPlugin.ReadObjects("SystemDebug", "DefaultProfile", SceneManager.GetActiveScene().name, "WristSave");
	}
}
