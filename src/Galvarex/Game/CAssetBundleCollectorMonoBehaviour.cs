/*
 * Opens asset bundles by name for a MonoBehaviour and closes them when it is destroyed. Every
 * Open* helper turns game data (character, heroine, item, fragment, reward) into a bundle name and
 * passes it to CheckOpenAssetBundle. Only bundles that method opens itself are recorded in
 * mLoadedAssetBundles. OnDestroy later closes exactly those handles, so a bundle that was already
 * open elsewhere is used here but left for its owner to close.
 */
using SelbeDex;
using System.Collections.Generic;
using UnityEngine;

namespace Galvarex.Game
{
    public class CAssetBundleCollectorMonoBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Maps each bundle name to the handle this component opened. It is both the cache for
        /// repeat requests and the list OnDestroy closes.
        /// </summary>
        protected Dictionary<string, int> mLoadedAssetBundles = new Dictionary<string, int>();

        /// <summary>
        /// Returns the bundle's handle, or -1. A cached name returns its stored handle at once. A
        /// bundle already open through CAssetBundleMgr returns its existing handle without being
        /// recorded. Otherwise the bundle is opened and recorded only when Open does not return -1.
        /// A failed open is not cached, so a later call tries again.
        /// </summary>
        public int CheckOpenAssetBundle(string assetBundle)
        {
            int _AssetBundleData = -1;

            if (!mLoadedAssetBundles.TryGetValue(assetBundle, out _AssetBundleData))
            {
                // On a miss TryGetValue sets the out value to 0, so the -1 failure value is
                // restored here.
                _AssetBundleData = -1;

                if (!SelbeDex.CAssetBundleMgr.IsOpen(assetBundle))
                {
                    int _Handle = CAssetBundleMgr.Open(assetBundle);

                    if (_Handle != -1)
                    {
                        mLoadedAssetBundles[assetBundle] = _Handle;

                        _AssetBundleData = _Handle;
                    }
                }
                else
                    _AssetBundleData = CAssetBundleMgr.GetHandle(assetBundle);
            }

            return _AssetBundleData;
        }

        /// <summary>
        /// An override that skips the base call leaves the recorded bundles open.
        /// </summary>
        protected virtual void OnDestroy()
        {
            foreach (var iData in mLoadedAssetBundles)
            {
                CAssetBundleMgr.Close(iData.Value);
            }

            mLoadedAssetBundles.Clear();
        }

        /// <summary>
        /// Returns false when the handle maps to no loaded bundle. Otherwise it asks that bundle's
        /// m_AssetBundleData whether it holds the asset name.
        /// </summary>
        public bool Contains(int handle, string asset)
        {
            var assetBundle = SelbeDex.CAssetBundleMgr.GetAssetBundle(handle);
            if(assetBundle == null) {
                return false;
            }

            
            return assetBundle.m_AssetBundleData.Contains(asset);
        }

        /// <summary>
        /// A zero m_Heroine selects the character data and any other value selects the heroine
        /// data. Both build an Illust bundle name from the ID and setting index.
        /// </summary>
        public void OpenCharacterImageAssetBundle(CCharacters.CParameter param, int settingIndex)
        {
            if (param.m_Heroine == 0)
            {
                OpenCharacterImageAssetBundle(param.m_Data, settingIndex);
            }
            else
            {
                OpenHeroineImageAssetBundle(param.m_HeroineData, settingIndex);
            }
        }

        public void OpenCharacterImageAssetBundle(Galvarex.MD.DCharacterData character, int settingIndex = 0)
        {
            string _AssetBundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Illust, character.m_sID, settingIndex);

            CheckOpenAssetBundle(_AssetBundleName);
        }

        public void OpenHeroineImageAssetBundle(Galvarex.MD.DHeroineData heroine, int settingIndex = 0)
        {
            string _AssetBundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Illust, heroine.m_sID, settingIndex);

            CheckOpenAssetBundle(_AssetBundleName);
        }

        public void OpenCharacterImageAssetBundle(CCharacters.CParameter character, CGameDefine.ECharaAssetBundle i_AssetBundleType = CGameDefine.ECharaAssetBundle.Illust)
        {
            string _AssetBundleName = CGameWork.GetCharaAssetBundleName(i_AssetBundleType, character);

            CheckOpenAssetBundle(_AssetBundleName);
        }

        /// <summary>
        /// Works like the overload above, but may strip one character from the built name before
        /// opening it.
        /// </summary>
        public void OpenCharacterImageAssetBundle_NgGift(CCharacters.CParameter character, CGameDefine.ECharaAssetBundle i_AssetBundleType = CGameDefine.ECharaAssetBundle.Illust)
        {
            string _AssetBundleName = CGameWork.GetCharaAssetBundleName(i_AssetBundleType, character);

            // Checks the character 12 positions from the end. Example: in a 20-character name
            // index 8 is checked; if it is "g", Remove drops it and a 19-character name is opened.
            // Names of 12 characters or fewer pass through unchanged.
            if((_AssetBundleName.Length > 12) && (_AssetBundleName.Substring(_AssetBundleName.Length - 12, 1) == "g")) //NGギフト時のIDだったら
                _AssetBundleName = _AssetBundleName.Remove(_AssetBundleName.Length - 12, 1); //通常時のIDに戻す

            CheckOpenAssetBundle(_AssetBundleName);
        }

        /// <summary>
        /// The bundle name is the data's image field plus ".arc"; null data opens nothing. The
        /// three helpers below follow the same pattern.
        /// </summary>
        public void OpenFragmentImageAssetBundle(Galvarex.MD.DFragmentData data)
        {
            if(data != null)
            {
                var fragmengAsset = data.m_sImage + ".arc";

                CheckOpenAssetBundle(fragmengAsset);
            }
        }

        public void OpenItemIconAssetBundle(Galvarex.MD.DItemSettingData item)
        {
            if(item != null)
            {
                string _AssetBundleName = item.m_sIcon + ".arc";

                CheckOpenAssetBundle(_AssetBundleName);
            }
        }

        public void OpenIllusionStoneAssetBundle(Galvarex.MD.DItemIllusionStoneData item)
        {
            if(item != null)
            {
                string _AssetBundleName = item.m_sIconImg + ".arc";

                CheckOpenAssetBundle(_AssetBundleName);
            }
        }

        public void OpenHeroFragmentAssetBundle(Galvarex.MD.DHeroFragmentData hfrag)
        {
            if(hfrag != null)
            {
                string _AssetBundleName = hfrag.m_sImg + ".arc";

                CheckOpenAssetBundle(_AssetBundleName);
            }
        }

        /// <summary>
        /// Looks up the reward's data by ID and opens the icon bundle for its type. Reward types
        /// other than these four open nothing.
        /// </summary>
        public void OpenRewardIconAssetBundle(Galvarex.MD.DItemRewardData item)
        {
            switch (item.m_eRewardType)
            {
                case Galvarex.MD.DItemRewardData.RewardType.IllusionStone:
                    {
                        OpenIllusionStoneAssetBundle(Galvarex.MD.DItemIllusionStone.GetData(item.m_sIllsStnID));
                    }
                    break;

                case Galvarex.MD.DItemRewardData.RewardType.Item:
                    {
                        OpenItemIconAssetBundle(Galvarex.MD.DItemSetting.GetData(item.m_sItemID));
                    }
                    break;

                case Galvarex.MD.DItemRewardData.RewardType.Fragment:
                    {
                        OpenFragmentImageAssetBundle(Galvarex.MD.DFragment.GetData(item.m_sFragmentID));
                    }
                    break;

                case Galvarex.MD.DItemRewardData.RewardType.Character:
                    {
                        OpenCharacterImageAssetBundle(Galvarex.MD.DCharacter.GetData(item.m_sCharaID), 0 );
                    }
                    break;
            }
        }

        /// <summary>
        /// A group with exactly one constant reward shows that reward's own icon; otherwise the
        /// group's image is used when one is set. With zero or several constant rewards and no
        /// image name, nothing is opened.
        /// </summary>
        public void OpenRewardIconAssetBundle(Galvarex.MD.DItemRewardGroupData rg)
        {
            var rewards = rg.GetConstantRewards();
            if(rewards.Length == 1)
            {
                OpenRewardIconAssetBundle(rewards[0].Item1);
            }
            else if(!string.IsNullOrEmpty(rg.m_sImg))
            {
                CheckOpenAssetBundle(rg.m_sImg + ".arc");
            }
        }
    }
}
