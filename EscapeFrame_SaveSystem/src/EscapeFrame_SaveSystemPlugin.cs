/*
 * Registers the plugin's own folder with OtherLoader when Awake runs, so the asset bundles placed
 * beside the DLL are loaded into the game.
 */
using System.IO;
using System.Reflection;
using BepInEx;

[BepInPlugin("Ax.EscapeFrame_SaveSystem", "EscapeFrame_SaveSystem", "1.0.5")]
[BepInDependency("h3vr.otherloader", "1.1.5")]
[BepInProcess("h3vr.exe")]

public class EscapeFrame_SaveSystemPlugin : BaseUnityPlugin	{
	/// <summary>
	/// The folder that holds this plugin's DLL, used as the load path.
	/// </summary>
	private static readonly string BasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
	void Awake() {
		LoadAssets();
	}
	void LoadAssets() => OtherLoader.OtherLoader.RegisterDirectLoad(BasePath, "Ax.EscapeFrame_SaveSystem", "", "ef.savesystem", "", "");
}
