using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galvarex.Tests.Tools
{
	/// <summary>The BustupPositioningTest scene: its two characters' bust sprites placed by their setting rows' offsets
	/// (stubs/Server/MasterData: st_dal_tohka_001_1 (160, -320), st_dal_kotri_001_1 (-320, 160)).</summary>
	[Collection("Engine")]
	public class BustupPositioningSceneTest
	{
		[Fact]
		public void BothSpritesArePlacedAtTheirSettingOffsets()
		{
			Engine.Reset();
			CAssetBundleMgr.CloseAll(true, false);
			// The scene's two characters and their setting rows: the stand-in's tables, as the app ships them and the boot loads them.
			var master = new GameServer.MasterData(System.IO.Path.Combine(System.AppContext.BaseDirectory, "MasterData"));
			foreach (string table in new[] { "character.json", "character_setting.json" })
			{
				CMasterData.ReLoad(table, CSecurity.Encry(master.Text(table)));
			}
			Engine.RegisterScene("BustupPositioningTest", typeof(BustupPositioningTest));
			// The bust art (blank here) given a size once the scene is in, before its Start, so the
			// sprite's pivot in pixels tells its place.
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sizeArt = (scene, mode) =>
			{
				Object.FindObjectOfType<BustupPositioningTest>().OpenCharacterImageAssetBundle(DCharacter.GetData("dal_tohka_001"), 0);
				Texture2D art = CResource.LoadTexture2D(CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.All, "dal_tohka_001"), UtDefine.EAssetBundleType.UI_Charcter_Icon);
				art.width = 800;
				art.height = 1600;
			};
			SceneManager.sceneLoaded += sizeArt;
			SceneManager.LoadScene("BustupPositioningTest");
			Engine.Frame();
			Engine.Frame();
			SceneManager.sceneLoaded -= sizeArt;

			var test = Object.FindObjectOfType<BustupPositioningTest>();
			// offset (160, -320) -> pivot (0.5 - 160 * 0.5 / 1600, 0.5 - 320 * 0.5 / 1600)
			Sprite sprite = test.SpriteRenderer.sprite;
			Assert.NotNull(sprite);
			Assert.Equal(0.45f, sprite.pivot.x / sprite.rect.width, 3);
			Assert.Equal(0.40f, sprite.pivot.y / sprite.rect.height, 3);
			Assert.Equal(100f, sprite.pixelsPerUnit);
			Assert.NotNull(test.Image.sprite);
			Assert.Equal(new Vector2(0.60f, 0.55f), test.Image.GetComponent<RectTransform>().pivot);
			Engine.Reset();
		}
	}
}
