/*
 * Holds the resources for one gacha effect as public fields: the effect ID, its effect settings
 * data and the sprite used in the result icon list.
 */
namespace Galvarex.Home
{
    using Game;
    using MD;
    using UnityEngine;

    public class ExchangeResources
    {
        // ガチャエフェクトファイル名
        public string mEffectID;

        // ガチャエフェクトデータ
        public DGachaEffectData mEffectSettingData;

        // 抽選結果アイコンリスト表示用画像(左)
        public Sprite mDetailImage;
    }
}
