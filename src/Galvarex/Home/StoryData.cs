/*
 * Wraps story registration records for the story list and groups them by chapter. StoryData.Create
 * starts each story disabled and not new, and ChapterData derives its own state from its stories:
 * a chapter is enabled or new when any story is.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Linq = System.Linq.Enumerable;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Assertions;
using Spine.Unity;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using SelbeDex;
using JsonNode = SelbeDex.Json.JsonNode;

namespace Galvarex.Home
{
	/// 物語一覧
	public class StoryData
	{
		public DStoryBookRegistrationData mStoryData;
		public string[] mScriptNames;
		public bool mEnable;
		public bool mIsNew;

		public static StoryData Create(DStoryBookRegistrationData storydata)
		{
			StoryData data		= new StoryData();
			data.mStoryData		= storydata;
			// The record's array itself is kept, not a copy.
			data.mScriptNames	= data.mStoryData.m_sScriptFile;
			data.mIsNew			= false;
			data.mEnable		= false;
			return data;
		}
	}
	public class ChapterData
	{
		public DChapterBookRegistrationData mChapterData;
		public List<StoryData> mStoryDatas = new List<StoryData>();
		public bool IsEnable()
		{
			foreach(StoryData storydata in mStoryDatas) {
				if(storydata.mEnable) {
					return true;
				}
			}
			return false;
		}

		public bool IsNew()
		{
			foreach(StoryData storydata in mStoryDatas) {
				if(storydata.mIsNew) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts enabled stories only, on each read: three stories with two enabled give 2. An
		/// empty chapter gives 0, and IsEnable and IsNew give false.
		/// </summary>
		public int Count {
			get {
				int result = 0;
				foreach(StoryData storydata in mStoryDatas) {
					if(storydata.mEnable) {
						++result;
					}
				}
				return result;
			}
		}
	}
}
