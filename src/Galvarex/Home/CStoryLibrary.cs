/*
 * Builds the story collection from the registered stories sent by the server and from master data.
 * SetNetworkResponse keeps enabled, known stories and derives the sets of their chapters and
 * parts. Init groups parts by story type into main, character and event lists of PartData, each
 * holding sorted ChapterData with sorted StoryData. A category banner opens ChapterSelect, a
 * chapter opens StorySelect, and a story runs its scripts one after another in ToStoryView. Back
 * navigation is a stack of callbacks whose top is mirrored into mOnBackButton.
 */
namespace Galvarex.Home {
  using Galvarex.Adv;
  using Galvarex.Game;
  using Galvarex.MD;
  using Obdanor.Feature;
  using SelbeDex;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using TMPro;
  using UnityEngine;
  using UnityEngine.UI;
using SelbeDex.Json;

  /// <summary>
  /// A part with those of its chapters that have at least one enabled story.
  /// </summary>
  public class PartData {
    public DPartBookRegistrationData mPartData;
    public List<ChapterData>         mChapterDatas = new List<ChapterData>();
    /// <summary>
    /// True when any chapter is enabled; false for a part with no chapters.
    /// </summary>
    public bool                      IsEnable() {
      foreach (var data in mChapterDatas) {
        if (data.IsEnable()) {
          return true;
        }
      }

      return false;
    }
    public bool IsNew() {
      foreach (var data in mChapterDatas) {
        if (data.IsNew()) {
          return true;
        }
      }

      return false;
    }
    /// <summary>
    /// Counts the chapters whose Count is above zero, not the stories in them.
    /// </summary>
    public int Count {
      get {
        var count = 0;
        foreach (var n in mChapterDatas) {
          count += n.Count > 0 ? 1 : 0;
        }

        return count;
      }
    }
  }

  public class CStoryLibrary : CLibraryBase {
    private       List<PartData>        mMainStories      = new List<PartData>();
    private       List<PartData>        mCharacterStories = new List<PartData>();
    private       List<PartData>        mEventStories     = new List<PartData>();
    /// <summary>
    /// Filled by SetNetworkResponse with only stories that have master data and visibility 2, so
    /// is_enable is true for every stored entry.
    /// </summary>
    public static List<RegisteredStory> mRegisteredStories = new List<RegisteredStory>();
    /// <summary>
    /// Chapter IDs of the stored stories; being a set, two stories of one chapter give one entry.
    /// </summary>
    public static HashSet<string>
                                        mRegisteredChapters = new HashSet<string>();
    public static HashSet<string>       mRegisteredParts    = new HashSet<string>();
    public class RegisteredStory {
      public string id;
      public bool   is_new;
      public bool   is_enable;
    }

    public PartSelect           mPartSelect;
    public ChapterSelect        mChapterSelect;
    public StorySelect          mStorySelect;
    public Transform            mCategorySelect;
    /// <summary>
    /// Largest chapter count of any part and largest Count of any chapter over all three
    /// categories, computed in Init and read by ChapterSelect.Awake and StorySelect.Awake to
    /// pre-create rows.
    /// </summary>
    public static int           mChapterMax  = 0;
    public static int           mStoryMax    = 0;

    private const string LibraryMainStoryKey      = "LibraryMainStory";
    private const string LibraryCharacterStoryKey = "LibraryCharacterStory";
    private const string LibraryEventStoryKey     = "LibraryEventStory";

    /// <summary>
    /// The top is always what mOnBackButton points to: chapter-to-category at the bottom,
    /// story-to-chapter above it while a story list is open.
    /// </summary>
    private Stack<Action> mOnBackButtons = new Stack<Action>();

    /// <summary>
    /// Loads a PNG from the LibraryUI folder by its base name, with a centred pivot.
    /// </summary>
    public static Sprite LoadBannerFile(string name) {
      return SelbeDex.CResource.LoadSpriteCreate("Assets/Galvarex/GALVAREX-UI/Data/OutGameUI/LibraryUI/" + name + ".png"
                                                 ,SelbeDex.UtDefine.EAssetBundleType.None
                                                 ,0.5f
                                                 ,0.5f
                                                 ,1.0f);
    }
    /// <summary>
    /// Returns null when the prefab fails to load; Init runs only on a created component.
    /// </summary>
    public static CStoryLibrary Create(CLibrary library, Transform parent) {
      var story = SelbeDex.CResource.LoadPrefab("Object_Library.prefab"
                                                ,"Object_Library_Story"
                                                ,parent
                                                ,SelbeDex.UtDefine.EAssetBundleType.UI_Library)?.AddComponent<CStoryLibrary>();
      story?.Init(library);
      return story;
    }

    public static void SetNetworkResponse(JsonNode json) {
      // All three collections are rebuilt from scratch on every response.
      mRegisteredStories.Clear();
      mRegisteredChapters.Clear();
      mRegisteredParts.Clear();
      if (json != null && json.KeyIsValid("book")) {
        var books = json["book"];
        if (books.IsList()) {
          for (int i = 0; i < books.Count; ++i) {
            var book = new RegisteredStory();
            book.id = books[i]["id"].GetString();
            book.is_new = books[i]["is_new"].GetBool();
            // Only visibility 2 counts as enabled here.
            book.is_enable = books[i]["visibility"].GetInt() == 2;
            if (DStoryBookRegistration.GetData(book.id) != null && book.is_enable) {
              mRegisteredStories.Add(book);
            }
          }
        }
      }
      // Chapters and parts are derived after the loop, only from the stories that were kept.
      foreach (var story in mRegisteredStories) {
        mRegisteredChapters.Add(DStoryBookRegistration.GetData(story.id).m_sChapterID);
      }
      foreach (var chapter in mRegisteredChapters) {
        mRegisteredParts.Add(DChapterBookRegistration.GetData(chapter).m_sPartID);
      }
    }

    /// <summary>
    /// Returns the key of the registration whose last script is script_name, where last means the
    /// final array slot or a slot followed by an empty one. With {"a", "b", ""}, "b" returns the
    /// key and "a" does not, since the next slot is filled. Returns "" when nothing matches.
    /// </summary>
    public static string GetBookID(string script_name) {
      foreach (var pair in DStoryBookRegistration.GetData()) {
        for (int i = 0; i < pair.Value.m_sScriptFile.Length; ++i) {
          if (pair.Value.m_sScriptFile[i] == script_name) {
            if (pair.Value.m_sScriptFile.Length - 1 == i) {
              //終端なので
              return pair.Key;
            } else if (i < pair.Value.m_sScriptFile.Length - 1 && string.IsNullOrEmpty(pair.Value.m_sScriptFile[i + 1])) {
              //次がnull or emptyもしくは領域終端なので
              return pair.Key;
            }
          }
        }
      }
      return "";
    }

    /// <summary>
    /// Returns null when the chapter has no master data. Adds only the chapter's stories registered
    /// as enabled, with the New flag from the registration, sorted by m_iDispPriority ascending.
    /// </summary>
    private ChapterData _CreateChapterData(string chapter_id) {
      var data           = new ChapterData();
      data.mChapterData = DChapterBookRegistration.GetData(chapter_id);
      if (data.mChapterData == null) {
        return null;
      }

      foreach (var kvp in DStoryBookRegistration.GetData()) {
        if (kvp.Value.m_sChapterID != chapter_id) {
          continue;
        }

        var story = StoryData.Create(kvp.Value);
        // Linear search of the registered stories, once per story of the chapter.
        var reg   = mRegisteredStories.Find(a => a.id == kvp.Key);
        if (reg != null && reg.is_enable) {
          story.mEnable = true;
        }
        if (reg != null && reg.is_new) {
          story.mIsNew = true;
        }

        if (story.mEnable) {
          data.mStoryDatas.Add(story);
        }
      }

      data.mStoryDatas.Sort((a, b) => a.mStoryData.m_iDispPriority - b.mStoryData.m_iDispPriority);

      return data;
    }

    /// <summary>
    /// Returns null for null master data. Adds only registered chapters of this part that have at
    /// least one enabled story, sorted by m_iDispPriority.
    /// </summary>
    private PartData _CreatePartData(DPartBookRegistrationData partData) {
      if (partData == null)
        return null;

      var part = new PartData();
      part.mPartData = partData;
      foreach (var chapterID in mRegisteredChapters) {
        var chapterData = DChapterBookRegistration.GetData(chapterID);
        if (chapterData?.m_sPartID != partData.m_sID) {
          continue;
        }

        var chapter = this._CreateChapterData(chapterID);
        if (chapter != null && chapter.mStoryDatas.Count >= 1) {
          part.mChapterDatas.Add(chapter);
        }
      }

      part.mChapterDatas.Sort((a, b) => a.mChapterData.m_iDispPriority - b.mChapterData.m_iDispPriority);

      return part;
    }
    /// <summary>
    /// Sums PartData.Count, the number of chapters with content, over the given parts; zero
    /// disables that category's button in Init.
    /// </summary>
    private int GetStoryCount(List<PartData> l) {
      var count = 0;
      foreach (var n in l) {
        count += n.Count;
      }

      return count;
    }
    private void Init(CLibrary library) {
      mParent = library;
      mParent.CheckOpenAssetBundle("library_ui.arc");

      mCategorySelect = transform.Find("Library_Story");

      Transform it_main  = transform.Find("Library_Story/Base_Story/Group/Base_Main_Story");
      Transform it_chara = transform.Find("Library_Story/Base_Story/Group/Base_Chara_Story");
      Transform it_event = transform.Find("Library_Story/Base_Story/Group/Base_Event_Story");

      it_main.gameObject.GetComponent<UnityEngine.UI.Image>().sprite  = LoadBannerFile("libr_banner_main_story_title");
      it_chara.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = LoadBannerFile("libr_banner_chara_story_title");
      it_event.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = LoadBannerFile("libr_banner_event_story_title");

      // All three banners share _OnButton, which tells them apart by the key passed here.
      CButton button_main_story  = mParent.mButtonControl.AddButton(LibraryMainStoryKey
                                                                   ,it_main.gameObject
                                                                   ,_OnButton
                                                                   ,null
                                                                   ,null
                                                                   ,null
                                                                   ,null
                                                                   ,null);
      CButton button_chara_story = mParent.mButtonControl.AddButton(LibraryCharacterStoryKey
                                                                   ,it_chara.gameObject
                                                                   ,_OnButton
                                                                   ,null
                                                                   ,null
                                                                   ,null
                                                                   ,null
                                                                   ,null);
      CButton button_event_story = mParent.mButtonControl.AddButton(LibraryEventStoryKey
                                                                   ,it_event.gameObject
                                                                   ,_OnButton
                                                                   ,null
                                                                   ,null
                                                                   ,null
                                                                   ,null
                                                                   ,null);
      //パートに分き用のリストを用意する
      Dictionary<string, List<PartData>> parts = new Dictionary<string, List<PartData>>();
      parts["main"]      = mMainStories;
      parts["character"] = mCharacterStories;
      parts["event"]     = mEventStories;
      // Each part is filed under its m_sStoryType, which must be "main", "character" or "event",
      // since any other value makes the dictionary indexer throw; parts without master data are
      // skipped.
      foreach (var parID in mRegisteredParts) {
        var partData = DPartBookRegistration.GetData(parID);
        var part = this._CreatePartData(partData);

        if (part != null) {
          parts[partData.m_sStoryType].Add(part);
        }
      }

      // An empty category always counts zero here, so its button is made non-interactable.
      if (GetStoryCount(mMainStories) == 0) {
        button_main_story.Interactable(false);
      }
      if (GetStoryCount(mCharacterStories) == 0) {
        button_chara_story.Interactable(false);
      }
      if (GetStoryCount(mEventStories) == 0) {
        button_event_story.Interactable(false);
      }

      mPartSelect         = transform.Find("Library_MainStory").gameObject.AddComponent<PartSelect>();
      mChapterSelect      = transform.Find("Library_Chapter").gameObject.AddComponent<ChapterSelect>();
      mStorySelect        = transform.Find("Library_Scenario").gameObject.AddComponent<StorySelect>();
      // Reset before recomputing because the values are static and outlive earlier visits.
      CStoryLibrary.mChapterMax = 0;
      CStoryLibrary.mStoryMax   = 0;
      foreach (var part in this.mMainStories) {
        CStoryLibrary.mChapterMax = Math.Max(CStoryLibrary.mChapterMax, part.Count);
        foreach (var chapter in part.mChapterDatas) {
          CStoryLibrary.mStoryMax = Math.Max(CStoryLibrary.mStoryMax, chapter.Count);
        }
      }
      foreach (var part in this.mCharacterStories) {
        CStoryLibrary.mChapterMax = Math.Max(CStoryLibrary.mChapterMax, part.Count);
        foreach (var chapter in part.mChapterDatas) {
          CStoryLibrary.mStoryMax = Math.Max(CStoryLibrary.mStoryMax, chapter.Count);
        }
      }
      foreach (var part in this.mEventStories) {
        CStoryLibrary.mChapterMax = Math.Max(CStoryLibrary.mChapterMax, part.Count);
        foreach (var chapter in part.mChapterDatas) {
          CStoryLibrary.mStoryMax = Math.Max(CStoryLibrary.mStoryMax, chapter.Count);
        }
      }

      base.BaseInit(CLibrary.Mode.Story);
    }

    private void _OnButton(CButton btn) {
      switch (btn.m_Key) {
        default:
          break;
        case LibraryMainStoryKey: {
          Game.CSound.PlaySE(CSnddef.SE_OK);
          // With two or more parts SetupPartSelect is called; with one, the chapter-to-category
          // callback is pushed and the first part's chapter list opens directly, so back returns
          // to the banners.
          if (mMainStories.Count >= 2) {
            SetupPartSelect(mMainStories);
          } else {
            mOnBackButtons.Push(_OnBackButtonChapterToMain);
            mOnBackButton = mOnBackButtons.Peek();
            SetupChapterSelect(mMainStories[0]);
          }
        }
          break;

        case LibraryCharacterStoryKey: {
          Game.CSound.PlaySE(CSnddef.SE_OK);
          if (mCharacterStories.Count >= 2) {
            SetupPartSelect(mCharacterStories);
          } else {
            mOnBackButtons.Push(_OnBackButtonChapterToMain);
            mOnBackButton = mOnBackButtons.Peek();
            SetupChapterSelect(mCharacterStories[0]);
          }
        }
          break;

        case LibraryEventStoryKey: {
          Game.CSound.PlaySE(CSnddef.SE_OK);
          if (mEventStories.Count >= 2) {
            SetupPartSelect(mEventStories);
          } else {
            mOnBackButtons.Push(_OnBackButtonChapterToMain);
            mOnBackButton = mOnBackButtons.Peek();
            SetupChapterSelect(mEventStories[0]);
          }
        }
          break;
      }
    }

    private void _OnBackButtonChapterToMain() {
      Game.CSound.PlaySE(CSnddef.SE_CANCEL);
      mCategorySelect.gameObject.SetActive(true);
      mChapterSelect.gameObject.SetActive(false);
      // Going back to the banners empties the stack and clears the back button.
      mOnBackButtons.Clear();
      mOnBackButton = null;
    }

    private void _OnBackButtonStoryToChapter() {
      Game.CSound.PlaySE(CSnddef.SE_CANCEL);
      mChapterSelect.gameObject.SetActive(true);
      mStorySelect.gameObject.SetActive(false);
      // Pops the story-to-chapter callback so the chapter-to-category callback below it becomes
      // the back action again.
      mOnBackButtons.Pop();
      mOnBackButton = mOnBackButtons.Peek();
    }

    private void SetupChapterSelect(PartData partData) {
      mCategorySelect.gameObject.SetActive(false);
      mChapterSelect.gameObject.SetActive(true);
      mChapterSelect.Init(partData, this);
    }

    private void SetupPartSelect(List<PartData> parts) {
    }

    public void SetupStorySelect(ChapterData chapterData) {
      mChapterSelect.gameObject.SetActive(false);
      mStorySelect.gameObject.SetActive(true);
      mStorySelect.Init(chapterData, this);
      // Pushed after the story view opens, on top of the chapter-to-category callback.
      mOnBackButtons.Push(_OnBackButtonStoryToChapter);
      mOnBackButton = mOnBackButtons.Peek();
    }
  }

  public class PartSelect : MonoBehaviour {
  }

  /// <summary>
  /// Shows the chapters of one part as banner rows; buttons are created once per row index and
  /// reused across Init calls, and banner images are loaded one per frame from a queue.
  /// </summary>
  public class ChapterSelect : MonoBehaviour {
    private       Transform               mContents;
    private       TMP_Text                mTitle;
    private       PartData                mPartData;
    private       List<CButton>           mButtons;
    private       Queue<int>              mNeedImage;
    private       CStoryLibrary           mParent;
    private void Awake() {
      mContents = transform.Find("Scroll View/Viewport/Content");
      // Clones the first row until there are at least mChapterMax rows, using the value held when
      // Awake runs.
      if (mContents.childCount < CStoryLibrary.mChapterMax) {
        int d = CStoryLibrary.mChapterMax - mContents.childCount;
        for (int i = 0; i < d; ++i) {
          GameObject.Instantiate(mContents.GetChild(0), mContents);
        }
      }

      mTitle   = transform.Find("Base_Title_Chapter/Title_List_Chapter/Text_MainStory").gameObject.GetComponent<TMP_Text>();
      mButtons = new List<CButton>();
    }

    public void Init(PartData partData, CStoryLibrary library) {
      mParent = library;

      mTitle.text = partData.mPartData.m_sPartTitle;
      mPartData   = partData;
      // A fresh queue drops images still pending from a previously shown part.
      mNeedImage  = new Queue<int>();
      var i = 0;
      for (; i < partData.mChapterDatas.Count; ++i) {
        _CommonInit(i, partData.mChapterDatas[i]);
        // Rows with an image name are queued for _UpdateImage; the others stay transparent.
        if (!string.IsNullOrEmpty(partData.mChapterDatas[i].mChapterData.m_sChapterImg)) {
          mNeedImage.Enqueue(i);
        }

        // Rows below mButtons.Count already have a button from an earlier Init whose stored index
        // still matches the row, so only new rows get one.
        if (mButtons.Count <= i) {
          var button = mParent.mParent.mButtonControl.AddButton($"LibraryStoryChapter{i}", mContents.GetChild(i).gameObject, _OnChapterButton);
          button.SetParamInt(i);
          mButtons.Add(button);
        }
      }

      for (; i < mContents.childCount; ++i) {
        mContents.GetChild(i).gameObject.SetActive(false);
      }
    }

    private void Update() {
      _UpdateImage();
    }

    private void _UpdateImage() {
      // Loads at most one banner per frame.
      if (mNeedImage.Count > 0) {
        var index = mNeedImage.Dequeue();
        _SetResources(index, mPartData.mChapterDatas[index]);
      }
    }
    private void _CommonInit(int index, ChapterData chapter) {
      var t = mContents.GetChild(index);
      t.gameObject.SetActive(true);

      // Transparent until _SetResources assigns the sprite and sets the colour to white.
      t.gameObject.GetComponent<Image>().color = new Color(0, 0, 0, 0);
    }
    private void _SetResources(int index, ChapterData chapter) {
      var image = mContents.GetChild(index).gameObject.GetComponent<Image>();
      image.sprite = CStoryLibrary.LoadBannerFile(chapter.mChapterData.m_sChapterImg);
      image.color  = Color.white;
    }

    private void _OnChapterButton(CButton btn) {
      CSound.PlaySE(CSnddef.SE_OK);
      int index = btn.GetParamInt();
      // The index stored on the button picks the chapter from the part shown now.
      mParent.SetupStorySelect(mPartData.mChapterDatas[index]);
    }
  }

  /// <summary>
  /// Lists the stories of one chapter and plays the chosen one's scripts; the static fields are
  /// shared with the static OnReturn, which CLibrary.OnReturn calls when a script hands control
  /// back.
  /// </summary>
  public class StorySelect : MonoBehaviour {
    private  Transform                mContents;
    private  TMP_Text                 mTitle;
    private  ChapterData              mChapterData;
    private  List<CButton>            mButtons;
    private  CStoryLibrary            mParent;

    /// <summary>
    /// Number of scripts in the running story and index of the current one; OnReturn compares them.
    /// </summary>
    private static int  mAdvShowCount;
    private static int  mAdvShowIndex;
    /// <summary>
    /// Set by OnReturn and awaited by ToStoryView for scripts started with CAdv.SceneSetting.
    /// </summary>
    private static bool mSignal;
    
    
    private void Awake() {
      mContents = transform.Find("Scroll View/Viewport/Content");
      if (mContents.childCount < CStoryLibrary.mStoryMax) {
        int d = CStoryLibrary.mStoryMax - mContents.childCount;
        for (int i = 0; i < d; ++i) {
          GameObject.Instantiate(mContents.GetChild(0), mContents);
        }
      }

      mTitle   = transform.Find("Base_Title_Part/Title_List_Part/Text_MainStory").gameObject.GetComponent<TMP_Text>();
      mButtons = new List<CButton>();
    }

    public void Init(ChapterData chapterData, CStoryLibrary library) {
      mParent       = library;
      mTitle.text   = chapterData.mChapterData.m_sChapterTitle;
      mChapterData  = chapterData;
      var index = 0;
      foreach (var story in mChapterData.mStoryDatas) {
        _CommonInit(index, story);

        if (mButtons.Count <= index) {
          var button = mParent.mParent.mButtonControl.AddButton($"LibraryStoryScenario{index}", mContents.GetChild(index).gameObject, _OnStoryButton);
          button.SetParamInt(index);
          mButtons.Add(button);
        }

        ++index;
      }

      for (; index < mContents.childCount; ++index) {
        mContents.GetChild(index).gameObject.SetActive(false);
      }

      // These bundles are opened when the list is shown, before any script is played.
      mParent.mParent.CheckOpenAssetBundle("dal_tohka_001_cmn.arc");
      mParent.mParent.CheckOpenAssetBundle("common_effects.arc");
      mParent.mParent.CheckOpenAssetBundle("gacha_ui.arc");
      mParent.mParent.CheckOpenAssetBundle("gacha_effects.arc");
    }

    private void _CommonInit(int index, StoryData storyData) {
      // Rows beyond the existing children are skipped.
      if (mContents.childCount <= index) {
        return;
      }

      var t = mContents.GetChild(index);
      t.gameObject.SetActive(true);

      t.Find("dummy_Text_MainStoryBanner").gameObject.GetComponent<TMP_Text>().text = storyData.mStoryData.m_sStoryTitle;
    }

    private void _OnStoryButton(CButton btn) {
      Game.CSound.PlaySE(CSnddef.SE_OK);
      // Runs on the static coroutine handler because ToStoryView deactivates the base canvas
      // holding this view, and Unity stops coroutines on inactive objects.
      CoroutineHandler.StartStaticCoroutine(ToStoryView(mChapterData.mStoryDatas[btn.GetParamInt()].mScriptNames));
    }


    private IEnumerator ToStoryView(string[] scriptNames) {
      var setup_model = false;
      
      // Set per story so OnReturn can tell when the last script has returned.
      mAdvShowCount = scriptNames.Length;
      for (int i = 0; i < scriptNames.Length; ++i) {
        mAdvShowIndex = i;
        // Cleared before each script so a signal from the previous one is not taken as this one's
        // end.
        mSignal       = false;

        // Only the first script fades out and, for a "joining" story, loads the Joining_bg2D
        // prefab and creates StaticGachaScene under the CLibrary object; setup_model records that
        // it must be removed afterwards.
        if (i == 0) {
          Game.CFade.FadeOut(new Color(0, 0, 0, 1f), 0.5f);
          yield return new WaitForSeconds(0.5f);
          if (scriptNames[0].StartsWith("joining")) {
            setup_model = true;
            var res_async = SelbeDex.CResource.LoadAsync("Joining_bg2D.prefab"
                                                         ,SelbeDex.UtDefine.EAssetBundleType.UI_Library
                                                         ,"");
            yield return new WaitUntil(() => {
              return res_async.IsDone();
            });
            res_async.LoadPrefab("StaticGachaScene", mParent.mParent.transform);
          }
        }

        //story
        var packName       = Game.CGameWork.GetAdvPackName(scriptNames[i]);
        var advFileName    = Game.CGameWork.GetAdvFileName(scriptNames[i]);
        bool endModeIsJoin = false;

        //push fg
        mParent.mParent.mCanvasBase.gameObject.SetActive(false);
        CHome.SetCanvasActive(0);

        // The ADV globals name the script pack and file and send the ADV back to the library when
        // it ends.
        Galvarex.Game.CGameWork.m_AdvScriptPack     = new CPack(packName, UtDefine.EAssetBundleType.AdvScript);
        Galvarex.Game.CGameWork.m_AdvScriptFileName = advFileName;
        Galvarex.Game.CGameWork.m_AdvNextMode       = Galvarex.Game.CGameWork.EAdvNextMode.Library;
        //load adv
        if (scriptNames[i].StartsWith("joining-")){
          // Removes the 8-character "joining-" prefix: "joining-abc" gives "abc", which is passed
          // to SceneSettingCharaJoining.
          var a_properties = scriptNames[i].Substring(8);
          Game.CSound.PlayBGM(0,"GC_CONNECT",0,true);
          CAdv.SceneSettingCharaJoining(2100,a_properties, null);
        } else {
          // Other scripts use the plain ADV scene and set endModeIsJoin, so the loop waits for
          // mSignal instead of polling CAdv.
          CAdv.SceneSetting(2100, true);
          endModeIsJoin = true;
        }
        
        

        if (i == 0) {
          Galvarex.Game.CFade.FadeIn(new Color(0, 0, 0, 0), 0.5f);
        }
        // Waiting starts one second after the scene was requested.
        yield return new WaitForSeconds(1.0f);

        // mSignal is raised by OnReturn, reached through CLibrary.OnReturn while the boot mode is
        // Story; the other branch waits until CAdv stops playing and then calls CLibrary.OnReturn
        // itself.
        if (endModeIsJoin) {
          //special
          yield return new WaitUntil(() => {
            return mSignal;
          });
        } else {
          // wait for adv to end
          yield return new WaitWhile(() => {
            return Galvarex.Adv.CAdv.IsPlaying();
          });

          CLibrary.OnReturn();
        }
      }

      // Fades out instantly, destroys every child of the CLibrary transform, not only the loaded
      // scene, then fades back in.
      if (setup_model) {
        Game.CFade.FadeOut(new Color(0, 0, 0, 1f), 0f);
        for (int i = mParent.mParent.transform.childCount - 1; i >= 0; --i) {
          GameObject.Destroy(mParent.mParent.transform.GetChild(i).gameObject);
        }
        
        Game.CFade.FadeIn(new Color(0, 0, 0, 0), 0.5f);
      }
      // The story select music is started again after the whole sequence.
      Game.CSound.PlayBGM(0,"BGM_SYS12_03_STORY_SELECT");
    }

    /// <summary>
    /// Raises mSignal and returns true when the current script is the last one: with 3 scripts,
    /// index 2 gives true.
    /// </summary>
    public static bool OnReturn() {
      mSignal = true;
      return ((mAdvShowIndex + 1) == mAdvShowCount);
    }
  }
}
