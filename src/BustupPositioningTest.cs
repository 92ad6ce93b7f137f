/*
 * Loads two character illustrations in Start and shows each through a different path, so both can
 * be compared on screen. The sprite character's offset goes into the sprite creation along with
 * 100f. The image character's sprite is created with 0.5, 0.5 and 1f, and its offset is instead
 * assigned to the Image's RectTransform pivot.
 */
using SelbeDex;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.UI;
using Galvarex.MD;
using static SelbeDex.UtDefine;
using Galvarex;
using Galvarex.Game;

public class BustupPositioningTest : CAssetBundleCollectorMonoBehaviour
{
    public SpriteRenderer SpriteRenderer;
    public Image Image;

    public string SpriteCharacter = "dal_tohka_001";
    public string ImageCharacter  = "dal_kotri_001";

    // Start is called before the first frame update
    private void Start()
    {
        var IconPivot      = BustupPositioning.GetOffsetCharacter(SpriteCharacter, 0);
        var HelpBustupPose = BustupPositioning.GetOffsetCharacter(ImageCharacter, 0);
        // Both character bundles are opened before the illustration paths are built and loaded
        // below.
        OpenCharacterImageAssetBundle(DCharacter.GetData(SpriteCharacter), 0);
        OpenCharacterImageAssetBundle(DCharacter.GetData(ImageCharacter), 0);
        var iconCharacterPath = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.All, SpriteCharacter);
        SpriteRenderer.sprite = CResource.LoadSpriteCreate(iconCharacterPath
                                                         , EAssetBundleType.UI_Charcter_Icon
                                                         , IconPivot.x, IconPivot.y, 100f);
        var helpCharacterPath = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.All, ImageCharacter);
        Image.sprite = CResource.LoadSpriteCreate(helpCharacterPath, EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1f);
        Image.transform.GetComponent<RectTransform>().pivot = HelpBustupPose;
    }
}
