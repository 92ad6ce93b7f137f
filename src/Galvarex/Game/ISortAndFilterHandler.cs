/*
 * Receives sort and filter changes: one callback gets the chosen sort method and order, the other
 * gets every filter setting, including flags, a character type and a set of opus categories.
 */
using Galvarex.Home;
using System.Collections.Generic;

namespace Galvarex.Game
{
    public interface ISortAndFilterHandler
    {
        void OnChangeSort(CSortDialog.Method method, CSortOrderButton.Order order);
        void OnChangeFilter(CFilterDialog.RarityFlag rarity, CFriendFilter.FilterType characterType, CFilterDialog.ParameterFlag parameter, CFilterDialog.AttackCategoryFlag attack_category, HashSet<string> opus_category, CFilterDialog.FragmentReleaseFlag fragm_release, CFilterDialog.FragmentTypeFlag fragm_type);
    }
}
