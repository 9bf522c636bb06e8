/*
 * A level-list button. Initial copies the scene's thumbnail and display name and stores the
 * button's list index and owner, and Select passes that index to the owner.
 */
using Atlas;
using UnityEngine;
using UnityEngine.UI;


public class LevelButtonScript : MonoBehaviour {
	[HideInInspector]
	public string Author;
	[HideInInspector]
	public string Description;
	[HideInInspector]
	public int Index;
	public Image TargetMapIcon;
	public Text TargetMapName;
	LevelLoader Parent;

	public void Initial(CustomSceneInfo _Info, int _Index, LevelLoader _Parent)	{
		TargetMapIcon.sprite = _Info.ThumbnailSprite;
		TargetMapName.text = _Info.DisplayName;
		Index = _Index;
		Parent = _Parent;
	}

	/// <summary>
	/// Works only after Initial has set Parent.
	/// </summary>
	public void Select()	{
		Parent.CurrentSelectedLevelIndex = Index;
	}
}
