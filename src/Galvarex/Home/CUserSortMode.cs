/*
 * Saves the chosen sort key and order as a small JSON file in persistent storage, one file for
 * each Usage. It reads them back, or falls back to the per-usage defaults when no file exists.
 */
using UnityEngine;
using SelbeDex;
using Galvarex.Game;
using System;

namespace Galvarex.Home
{
	public class CUserSortMode
	{
		[System.Serializable]
		public struct Data
		{
			public string method;
			public string order;
		}

        static public void Save(CSortDialog.Usage usage, CSortDialog.Method method, CSortOrderButton.Order order)
		{
            var data = new Data
            {
                method = method.ToString(),
                order = order.ToString()
            };
			var json = JsonUtility.ToJson(data);

            // The path is SAVE_DATA_DIRECTORY/SortMode.<usage>.savedata; Load and DeleteAll build
            // the same name, so the three must stay in step.
            var path = $"{CGameDefine.SAVE_DATA_DIRECTORY}/SortMode.{usage}{".savedata"}";
            CFile.Save(CFile.EAccessType.Persisten, path, json);

		}

		static public void Load(CSortDialog.Usage usage,out CSortDialog.Method method,out CSortOrderButton.Order order)
		{
            var path = $"{CGameDefine.SAVE_DATA_DIRECTORY}/SortMode.{usage}{".savedata"}";
            string json = CFile.Load(CFile.EAccessType.Persisten, path);
            // Missing or empty content falls back to the defaults of both classes.
            if (string.IsNullOrEmpty(json))
			{
				method = CSortDialog.GetDefault(usage);
				order =  CSortOrderButton.GetDefault(usage);
			}
			else
			{
				var data = JsonUtility.FromJson<Data>(json);

				// Values are stored by enum name, so renaming a member makes Enum.Parse throw for
				// files saved under the old name.
				method = (CSortDialog.Method)Enum.Parse(typeof(CSortDialog.Method),data.method);
				order =  (CSortOrderButton.Order)Enum.Parse(typeof(CSortOrderButton.Order), data.order);
			}
		}

		static public void DeleteAll()
		{
			var en = Enum.GetNames(typeof(CSortDialog.Usage));
			for (int i = 0; i < en.Length; i++)
			{
				string path = CGameDefine.SAVE_DATA_DIRECTORY + "/SortMode." + en[i] + ".savedata";
				// Only files that exist are removed, so usages that were never saved are skipped.
				if (CFile.IsExist(CFile.EAccessType.Persisten, path))
				{
					CFile.Remove(CFile.EAccessType.Persisten, path);
				}
			}
		}
	}
}
