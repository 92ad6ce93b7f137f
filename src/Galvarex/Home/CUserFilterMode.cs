/*
 * Stores each filter dialog type's filter choices as JSON in its own save file and reads them
 * back. Save flattens the flag enums and the opus set into the serializable Data struct, and Load
 * turns that struct back into the same enums and set. Load returns NONE and an empty set when
 * nothing could be read. DeleteAll removes these files by name. Save and Load each build the same
 * "FilterMode.<type>.savedata" path under the save directory, so a change to one must be made in
 * the other.
 */
using System.Collections.Generic;
using SelbeDex;
using UnityEngine;
using Galvarex.Game;
using System;

namespace Galvarex.Home
{
	public class CUserFilterMode
	{
		/// <summary>
		/// JsonUtility needs this attribute; the flags are kept as ints and opus as an array, since
		/// JsonUtility writes arrays but not HashSet.
		/// </summary>
		[System.Serializable]
		public struct Data
		{
			public int rarity;
			public int characterType;
			public int parameterType;
			public int attackCategotyType;
			public int fragmentReleaseType;	// 欠片の解放フィルター.
			public int fragmentType;	// 欠片の種類それぞれ.

			public string[] opus;
		}

		static public void Save(CFilterDialog.TYPE type
			, CFilterDialog.RarityFlag rarity
			, CFriendFilter.FilterType chara
			, CFilterDialog.ParameterFlag parameter
			, CFilterDialog.AttackCategoryFlag attack
			, HashSet<string> opus
			, CFilterDialog.FragmentReleaseFlag fragmRelease = CFilterDialog.FragmentReleaseFlag.NONE
			, CFilterDialog.FragmentTypeFlag fragmType = CFilterDialog.FragmentTypeFlag.NONE)
		{

			var data = new Data();
			data.rarity = (int)rarity;
			data.characterType = (int)chara;
			data.parameterType = (int)parameter;
			data.attackCategotyType = (int)attack;
			data.fragmentReleaseType = (int)fragmRelease;
			data.fragmentType = (int)fragmType;

			// The set is copied in its enumeration order, so the order in the file carries no
			// meaning.
			data.opus = new string[opus.Count];
			var count = 0;
			foreach (var o in opus)
			{
				data.opus[count++] = o;
			}
			var str = UnityEngine.JsonUtility.ToJson(data);

			var sftw = new System.Text.StringBuilder();
			sftw.Append(CGameDefine.SAVE_DATA_DIRECTORY);
			sftw.Append("/FilterMode.");
			// Appending the enum writes its member name, not its number, so the file name is tied
			// to that name.
			sftw.Append(type);
			sftw.Append(".");
			sftw.Append("savedata");
			CFile.Save(CFile.EAccessType.Persisten, sftw.ToString(), str, true, true);
		}
		static public void Load(CFilterDialog.TYPE type
			, out CFilterDialog.RarityFlag rarity
			, out CFriendFilter.FilterType chara
			, out CFilterDialog.ParameterFlag parameter
			, out CFilterDialog.AttackCategoryFlag attack
			, out HashSet<string> opus 
			, out CFilterDialog.FragmentReleaseFlag fragmRelease
			, out CFilterDialog.FragmentTypeFlag fragmType )
		{
			var sftw = new System.Text.StringBuilder();
			sftw.Append(CGameDefine.SAVE_DATA_DIRECTORY);
			sftw.Append("/FilterMode.");
			sftw.Append(type);
			sftw.Append(".");
			sftw.Append("savedata");
			var str = CFile.Load(CFile.EAccessType.Persisten
						, sftw.ToString(), true);
			// 読み込み失敗時はヌルが帰ってくる.
			if (string.IsNullOrEmpty(str))
			{
				// Every out parameter has to be assigned before returning.
				rarity = CFilterDialog.RarityFlag.NONE;
				chara = CFriendFilter.FilterType.None;
				parameter = CFilterDialog.ParameterFlag.NONE;
				attack = CFilterDialog.AttackCategoryFlag.NONE;
				opus = new HashSet<string>();
				fragmRelease = CFilterDialog.FragmentReleaseFlag.NONE;
				fragmType = CFilterDialog.FragmentTypeFlag.NONE;
				return;
			}

			var data = UnityEngine.JsonUtility.FromJson<CUserFilterMode.Data>(str);
			rarity = (CFilterDialog.RarityFlag)data.rarity;
			chara = (CFriendFilter.FilterType)data.characterType;
			parameter = (CFilterDialog.ParameterFlag)data.parameterType;
			attack = (CFilterDialog.AttackCategoryFlag)data.attackCategotyType;
			// Repeated entries in the file collapse into one when added to the set.
			opus = new HashSet<string>();
			foreach (var o in data.opus)
			{
				opus.Add(o);
			}
			fragmRelease = (CFilterDialog.FragmentReleaseFlag)data.fragmentReleaseType;
			fragmType = (CFilterDialog.FragmentTypeFlag)data.fragmentType;
		}

		static public void DeleteAll()
		{
			// Names from CSortDialog.Usage are included too, so files named after sort usages are
			// also removed; the IsExist check skips names with no file.
			var names = new List<string>();
			names.AddRange(Enum.GetNames(typeof(CSortDialog.Usage)));
			names.AddRange(Enum.GetNames(typeof(CFilterDialog.TYPE)));
			
			foreach (var n in names)
			{
				var p = CGameDefine.SAVE_DATA_DIRECTORY + "/FilterMode." + n + ".savedata";
				if (CFile.IsExist(CFile.EAccessType.Persisten, p))
					CFile.Remove(CFile.EAccessType.Persisten, p);
			}
		}
	}
}
