/*
 * One save slot in the UI. It polls the save plugin about every 0.15 s to see whether its slot
 * file is valid. When valid, it colours the slot name green and shows the read button and the
 * file's date; otherwise it colours the name red and hides them. Its save and read actions write
 * or load that slot. Level slots are keyed by the level name read at Start, and player-only slots
 * use a shared "PlayerSuitSavedFiles" key.
 */
using System.IO;
using WELTERIX.BepInPlug.SaveLevelSystem;
using EF.Essential.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace WELTERIX.SaveLevelSystem {
	public class SaveSlotScript : MonoBehaviour {
		public string slotname = "SlotA";
		public bool IsPlayerOnly = false;
		public Text SlotName = null;
		public Text Date = null;
		public GameObject LowerPanel = null;
		public GameObject ReadButton = null;
		public GameObject TwoStep = null;
		public string LevelName = "NULL";
		private float timer = 0;
		private float Frequency = 0.15f;

		void Start() {
			LevelName = WorldInteraction.GetInstance().GetCurrentLevelName();
			SlotName.text = slotname;
			RefreshMyStat();
			// A random offset of up to ±0.05 s gives each slot its own period, so several slots
			// spread their polling across frames.
			Frequency += Random.Range(-0.05f, 0.05f);
		}

		void Update() {
			timer += Time.deltaTime;
			if (timer >= Frequency)	{
				RefreshMyStat();
				timer -= Frequency;
			}
		}

		public void SetTwoStepActive(bool Active)	{
			TwoStep.SetActive(Active);
		}
		public void SetLowerPanelActive(bool Active)	{
			LowerPanel.SetActive(Active);
		}

		public void SaveFunction()	{
			// The two flags are always opposite: a player-only slot sets the first and clears the
			// second.
			SaveLevelSystemPlugin.SaveObjects("SystemDebug", "DefaultProfile", IsPlayerOnly == false ? LevelName : "PlayerSuitSavedFiles", slotname, IsPlayerOnly, !IsPlayerOnly, 3000f);
		}
		public void ReadFunction()	{
			SaveLevelSystemPlugin.ReadObjects("SystemDebug", "DefaultProfile", IsPlayerOnly == false ? LevelName : "PlayerSuitSavedFiles", slotname);
		}

		public void RefreshMyStat()	{	
			string SavedFilePath = "";
			// When the save is valid, SavedFilePath holds the file path, and its last write time is
			// shown as the save date.
			if (SaveLevelSystemPlugin.IsSavedFileValid("SystemDebug", "DefaultProfile", IsPlayerOnly == false ? LevelName : "PlayerSuitSavedFiles", slotname, out SavedFilePath))	{
				SlotName.color = Color.green;
				ReadButton.SetActive(true);
				Date.text = new FileInfo(SavedFilePath).LastWriteTime.ToString();
			}
			else	{
				SlotName.color = Color.red;
				ReadButton.SetActive(false);
				Date.text = "";
			}
		}
	}
}
