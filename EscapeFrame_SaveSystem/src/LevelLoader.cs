/*
 * Builds a level-selection list and loads the chosen map. About 0.75 s after it first updates, it
 * asks the game manager whether the player is in the hideout and fetches both level lists. It then
 * spawns one button for each level of the other kind. Buttons write CurrentSelectedLevelIndex, and
 * LoadLevel uses it to index the same list.
 */
using System;
using System.Collections.Generic;
using Atlas;
using WELTERIX.BepInPlug.GameManager;
using UnityEngine;

public class LevelLoader : MonoBehaviour {
	public List<CustomSceneInfo> HideOutLevels;
	public List<CustomSceneInfo> BattleFieldLevels;
	public GameObject UIButtonPrefab = null;
	public GameObject UIContentObject = null;
	[HideInInspector]
	public int CurrentSelectedLevelIndex = -1;
	private bool IsInHideOut = false;
	private float timer = 0;
	private bool doonce = false;

	private void Update()	{
		if (!doonce)	{
			timer += Time.deltaTime;
			// Runs only once, after 0.75 s have built up, and doonce then stops further checks.
			if (timer > 0.75f)	{
				IsInHideOut = EFGameManager.IsInHideOut;
				BattleFieldLevels = EFGameManager.GetBattleFieldLevelList();
				HideOutLevels = EFGameManager.GetHideOutLevelList();

				FillUIList();

				doonce = true;
			}
		}
	}

	public void LoadLevel()	{
		Console.WriteLine("LoadLevel");
		if (CurrentSelectedLevelIndex >= 0)	{
			Console.WriteLine("LoadLevel2");
			if (IsInHideOut)	{
				EFGameManager.LoadBattleFieldMap(BattleFieldLevels[CurrentSelectedLevelIndex]);
				Console.WriteLine("LoadLevel BF");
			}
			else	{
				EFGameManager.LoadHideOutMap(HideOutLevels[CurrentSelectedLevelIndex]);
				Console.WriteLine("LoadLevel HO");
			}
		}
	}
	public void FillUIList()	{
		List<CustomSceneInfo> ToUse = null;
		if (IsInHideOut)
			ToUse = BattleFieldLevels;
		else
			ToUse = HideOutLevels;

		for (int j = 0; j < ToUse.Count; j++)	{
			// Each button is parented under UIContentObject and gets j, so its index matches its
			// position in ToUse.
			GameObject buttonObject = Instantiate(UIButtonPrefab, transform.position, transform.rotation, UIContentObject.transform);
			buttonObject.GetComponent<LevelButtonScript>().Initial(ToUse[j], j, this);
		}
	}
}
