/*
 * Popup windows for entering an ID and password, setting a new password, confirming a data
 * recovery and choosing a registration method. Each class has a static opener that loads a prefab
 * under the given parent and attaches the component. Start then wires the buttons, input fields
 * and in/out animation, and Update drives the button controller. A button handler records mResult
 * and plays the out animation. Callers run Exec as a coroutine until a result exists and the out
 * animation has stopped, then read the public fields and call Destroy.
 */
using Galvarex.Game;
using SelbeDex;
using Obdanor.Feature;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Galvarex.Home
{
  /// <summary>
  /// Collects a 10-digit ID and a letter-and-digit password. After OK, mID and mPassword hold the
  /// entered text. After cancel, both are empty strings.
  /// </summary>
  public class CIdPwWindow : MonoBehaviour
  {
    public string mPassword = "";
    public string mID = "";

    private CButtonCtr mButtonControl;
    private CAnimation mAnimation;

    private CButton mRegisterButton;

    private TMP_InputField  mInputField1;
    private CInputFieldTmpCtr mInputField1TmpCtr;
    private GameObject      mInput1Guide;

    private TMP_InputField  mInputField2;
    private CInputFieldTmpCtr mInputField2TmpCtr;
    private GameObject      mInput2Guide;

    /// <summary>
    /// Stays None until OK or cancel is pressed; Exec polls it to know when input is finished.
    /// </summary>
    public Result   mResult;

    /// <summary>
    /// Set at the end of Start's wiring. Exec waits on it first so its IsPlaying lambdas never run
    /// while mAnimation is still null.
    /// </summary>
    public bool mSetup;

    public static CIdPwWindow Open(Transform root,string id,string pw)
    {
      GameObject go = CResource.LoadPrefab("Window_CodeInput.prefab", "Window_CodeInput", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title);
      var window = go.AddComponent<CIdPwWindow>();
      window.Init(id,pw);
      return window;
    }

    /// <summary>
    /// Exec finishes only after a result exists and the out animation has ended; it does not
    /// destroy the window, so the caller must still call Destroy.
    /// </summary>
    public IEnumerator Exec()
    {
      yield return new WaitUntil(()=>mSetup);
      yield return new WaitWhile(()=>mAnimation.IsPlaying());

      yield return new WaitWhile(()=>mResult==Result.None);
      // Gives the out animation, started in the same handler that set the result, a frame before
      // IsPlaying is checked again.
      yield return null;
      yield return new WaitWhile(()=>mAnimation.IsPlaying());
    }

    public void Destroy()
    {
      Destroy(gameObject);
    }

    /// <summary>
    /// Only stores the values. The fields are looked up later in Start, which copies mID and
    /// mPassword into them.
    /// </summary>
    private void Init(string id, string pw) {
      mID = id;
      mPassword = pw;
    }

    void Start()
    {
      var window   = transform.Find("window");

      mButtonControl = new CButtonCtr();
      // Needs a Canvas on this object or an ancestor; without one, the .transform access on the
      // null result throws.
      mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
      mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>(), false);

      mInputField1  = window.Find("Input_Field_1").gameObject.GetComponent<TMP_InputField>();
      // Field 1 uses a digits-only filter, and its change handler rechecks the ID rule.
      mInputField1TmpCtr = new CInputFieldTmpCtr(mInputField1, "", _OnInputValidate1, _OnInputFieldChanged1);
      mInputField1TmpCtr.SetNewLineNg(true);
      mInputField1.onSelect.AddListener((string a)=>{_OnSelect1();});
      mInputField1.onDeselect.AddListener((string a)=>{_OnDeselect1();});
      // The guide label is optional. If Find returns null, mInput1Guide stays null and every ?.
      // call on it is skipped.
      mInput1Guide = window.Find("Text_InputField1")?.gameObject;

      mInputField2  = window.Find("Input_Field_2").gameObject.GetComponent<TMP_InputField>();
      mInputField2TmpCtr = new CInputFieldTmpCtr(mInputField2, "", _OnInputValidate2, _OnInputFieldChanged2);
      mInputField2TmpCtr.SetNewLineNg(true);
      mInputField2.onSelect.AddListener((string a)=>{_OnSelect2();});
      mInputField2.onDeselect.AddListener((string a)=>{_OnDeselect2();});
      mInput2Guide = window.Find("Text_InputField2")?.gameObject;

      mRegisterButton = mButtonControl.AddButton("ok", window.Find("Btn/button_ok").gameObject, _OnOk);
      // The register button starts disabled. The change handlers enable it only while both
      // validity flags are true.
      mRegisterButton.Interactable(false);

      mButtonControl.AddButton("cancel", window.Find("Btn/button_cancel").gameObject, _OnCancel);
      
      mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
      mAnimation.PlayIn();

      mSetup = true;

      // Prefills the fields, then refreshes both guides. For example, an empty id leaves guide 1
      // shown, while a non-empty pw hides guide 2.
      mInputField1.text = mID;
      mInputField2.text = mPassword;
      _OnDeselect1();
      _OnDeselect2();
    }

    void Update()
    {
      mButtonControl?.Update();
    }

    public enum Result
    {
      None,
      Ok,
      Cancel,
    }

    enum CodeType
    {
      Numeric,    // 数字
      Lower,      // 英字（小文字）
      Upper,      // 英字（大文字）
      Sign,       // 特殊記号
      Unassign,   // ブランク
    }

    static private char[] sValidSigns = { '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '[', ']', '{', '}', '<', '>', '|', '\\', '/', '?', '\'', '"', ';', ':', '-', '=', '+', '_' };

    /// <summary>
    /// Only ASCII digits and letters get a category. Every other character, including spaces,
    /// symbols and non-ASCII letters, maps to Unassign.
    /// </summary>
    private CodeType IsOfType(char c1)
    {
      if (c1 >= '0' && c1 <= '9') {return CodeType.Numeric;}
      if (c1 >= 'a' && c1 <= 'z') {return CodeType.Lower;}
      if (c1 >= 'A' && c1 <= 'Z') {return CodeType.Upper;}
      return CodeType.Unassign;
    }

    /// <summary>
    /// Input filter for field 1: any typed character c1 that is not a digit is replaced by '\0';
    /// str, idx and c2 are not read.
    /// </summary>
    private char _OnInputValidate1(string str, int idx, char c1, char c2)
    {
      if (IsOfType(c1)!=CodeType.Numeric) {return '\0';}
      return c1;
    }

    /// <summary>
    /// Input filter for field 2: accepts ASCII letters and digits and replaces anything else with
    /// '\0'.
    /// </summary>
    private char _OnInputValidate2(string str, int idx, char c1, char c2)
    {
      if (IsOfType(c1)==CodeType.Unassign) {return '\0';}
      return c1;
    }

    /// <summary>
    /// A password is valid when its length is 8 to 12 and it contains at least one digit, one
    /// lowercase and one uppercase letter, with no other characters. For example, "abcD1234"
    /// passes, "abcdefgh" fails because it has only lowercase letters, and "abcD123" fails because
    /// it is only 7 long.
    /// </summary>
    private bool _isValidPassword(string input)
    {
      // 8文字以上12文字以内
      bool f = false;
      if (input.Length >= 8 && input.Length <= 12)
      {
        // 数字・英字（大文字）・英字（小文字）の3種を含む
        var codes = new HashSet<CodeType>();
        for (int i=0 ; i < input.Length ; i++)
        {
          var cType = IsOfType(input[i]);
          if (cType == CodeType.Unassign)
          {
            // Any unclassified character empties the set, so the count check below fails whatever
            // else was seen; for example, "Abc1234!" fails.
            codes.Clear();
            break;
          }
          codes.Add(cType);
        }
        // The set can only hold Numeric, Lower and Upper here, so a count of 3 means all three
        // kinds occurred.
        f = (codes.Count >= 3);
      }
      return f;
    }

    /// <summary>
    /// An ID is valid only when it is exactly 10 characters, all ASCII digits. "0123456789" passes,
    /// while "012345678" (9 long) and "01234A6789" fail.
    /// </summary>
    private bool _isValidId(string input)
    {
      bool f = false;
      if (input.Length == 10) {
        f = true;
        for (int i = 0 ; i < input.Length ; i++) {
          if (IsOfType(input[i])!=CodeType.Numeric) {
            f=false;
            break;
          }
        }
      }
      return f;
    }

    /// <summary>
    /// Each flag holds the last validation result of its field. The OK button needs both to be
    /// true.
    /// </summary>
    public bool mInputField1IsValid;
    public bool mInputField2IsValid;

    /// <summary>
    /// Change handler for field 1. It updates the ID flag and the button state, and returns the
    /// text unchanged.
    /// </summary>
    private string _OnInputFieldChanged1(string input)
    {
      mInputField1IsValid = _isValidId(input);
      // The ?. lets the handler run before Start has created the register button.
      mRegisterButton?.Interactable(mInputField1IsValid && mInputField2IsValid);
      return input;
    }

    private string _OnInputFieldChanged2(string input)
    {
      mInputField2IsValid = _isValidPassword(input);
      mRegisterButton?.Interactable(mInputField1IsValid && mInputField2IsValid);
      return input;
    }

    //入力開始
    private void _OnSelect1()
    {
      mInput1Guide?.SetActive(false);
    }
    //入力終了
    private void _OnDeselect1()
    {
      // On leaving the field, the guide reappears only if the field is empty.
      mInput1Guide?.SetActive(mInputField1.text.Length == 0);
    }
    //入力開始
    private void _OnSelect2()
    {
      mInput2Guide?.SetActive(false);
    }
    //入力終了
    private void _OnDeselect2()
    {
      mInput2Guide?.SetActive(mInputField2.text.Length == 0);
    }


    /// <summary>
    /// Reads the final text from the fields; no check is repeated here because the button is
    /// interactable only while both flags are true.
    /// </summary>
    private void _OnOk(CButton b)
    {
      mID = mInputField1.text;
      mPassword = mInputField2.text;
      mResult = Result.Ok;
      mAnimation.PlayOut();
      CSound.PlaySE(CSnddef.SE_OK);
    }

    /// <summary>
    /// Clears both values so a caller reading mID and mPassword after a cancel sees empty strings.
    /// </summary>
    private void _OnCancel(CButton b)
    {
      mID = "";
      mPassword = "";
      mResult = Result.Cancel;
      mAnimation.PlayOut();
      CSound.PlaySE(CSnddef.SE_CANCEL);
    }
  }

  /// <summary>
  /// Asks for a new password twice. OK is enabled only when both entries pass the password rule and
  /// are identical; mPassword receives the value on OK and is emptied on cancel.
  /// </summary>
  public class CPasswordWindow : MonoBehaviour
  {
    public string mPassword = "";

    private CButtonCtr mButtonControl;
    private CAnimation mAnimation;

    private CButton mRegisterButton;

    private TMP_InputField  mInputField1;
    private CInputFieldTmpCtr mInputField1TmpCtr;
    private GameObject      mInput1Guide;

    private TMP_InputField  mInputField2;
    private CInputFieldTmpCtr mInputField2TmpCtr;
    private GameObject      mInput2Guide;

    public Result   mResult;

    public bool mSetup;

    /// <summary>
    /// Unlike CIdPwWindow, no values are passed in, so both fields start as the prefab leaves them.
    /// </summary>
    public static CPasswordWindow Open(Transform root)
    {
      GameObject go = CResource.LoadPrefab("Window_PasswordInput.prefab", "Window_PasswordInput", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title);
      return go.AddComponent<CPasswordWindow>();
    }

    public IEnumerator Exec()
    {
      yield return new WaitUntil(()=>mSetup);
      yield return new WaitWhile(()=>mAnimation.IsPlaying());

      yield return new WaitWhile(()=>mResult==Result.None);
      yield return null;
      yield return new WaitWhile(()=>mAnimation.IsPlaying());
    }

    public void Destroy()
    {
      Destroy(gameObject);
    }

    void Start()
    {
      var window   = transform.Find("window");

      mButtonControl = new CButtonCtr();
      mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
      mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>(), false);

      mInputField1  = window.Find("Input_Field_1").gameObject.GetComponent<TMP_InputField>();
      // Both fields share the same letter-and-digit filter and the same password rule.
      mInputField1TmpCtr = new CInputFieldTmpCtr(mInputField1, "", _OnInputValidate, _OnInputFieldChanged1);
      mInputField1TmpCtr.SetNewLineNg(true);
      mInputField1.onSelect.AddListener((string a)=>{_OnSelect1();});
      mInputField1.onDeselect.AddListener((string a)=>{_OnDeselect1();});
      mInput1Guide = window.Find("Text_InputField1")?.gameObject;

      mInputField2  = window.Find("Input_Field_2").gameObject.GetComponent<TMP_InputField>();
      mInputField2TmpCtr = new CInputFieldTmpCtr(mInputField2, "", _OnInputValidate, _OnInputFieldChanged2);
      mInputField2TmpCtr.SetNewLineNg(true);
      mInputField2.onSelect.AddListener((string a)=>{_OnSelect2();});
      mInputField2.onDeselect.AddListener((string a)=>{_OnDeselect2();});
      mInput2Guide = window.Find("Text_InputField2")?.gameObject;

      // The OK action is bound to the prefab's button_setting object.
      mRegisterButton = mButtonControl.AddButton("ok", window.Find("Btn/button_setting").gameObject, _OnOk);
      mRegisterButton.Interactable(false);

      mButtonControl.AddButton("cancel", window.Find("Btn/button_cancel").gameObject, _OnCancel);
      
      mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
      mAnimation.PlayIn();

      mSetup = true;
    }

    void Update()
    {
      mButtonControl?.Update();
    }

    public enum Result
    {
      None,
      Ok,
      Cancel,
    }

    enum CodeType
    {
      Numeric,    // 数字
      Lower,      // 英字（小文字）
      Upper,      // 英字（大文字）
      Sign,       // 特殊記号
      Unassign,   // ブランク
    }

    static private char[] sValidSigns = { '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '[', ']', '{', '}', '<', '>', '|', '\\', '/', '?', '\'', '"', ';', ':', '-', '=', '+', '_' };

    private CodeType IsOfType(char c1)
    {
      if (c1 >= '0' && c1 <= '9') {return CodeType.Numeric;}
      if (c1 >= 'a' && c1 <= 'z') {return CodeType.Lower;}
      if (c1 >= 'A' && c1 <= 'Z') {return CodeType.Upper;}
      return CodeType.Unassign;
    }

    private char _OnInputValidate(string str, int idx, char c1, char c2)
    {
      if (IsOfType(c1)==CodeType.Unassign) {return '\0';}
      return c1;
    }

    private bool _isValidPassword(string input)
    {
      // 8文字以上12文字以内
      bool f = false;
      if (input.Length >= 8 && input.Length <= 12)
      {
        // 数字・英字（大文字）・英字（小文字）の3種を含む
        var codes = new HashSet<CodeType>();
        for (int i=0 ; i < input.Length ; i++)
        {
          var cType = IsOfType(input[i]);
          if (cType == CodeType.Unassign)
          {
            codes.Clear();
            break;
          }
          codes.Add(cType);
        }
        f = (codes.Count >= 3);
      }
      return f;
    }

    public bool mInputField1IsValid;
    public bool mInputField2IsValid;

    private string _OnInputFieldChanged1(string input)
    {
      mInputField1IsValid = _isValidPassword(input);
      // Compares the new text of this field with the current text of the other one. For example,
      // with both fields at "Abc12345" the button is enabled; typing "Abc123456" into field 1 is
      // still valid but differs from field 2, so the button turns off.
      mRegisterButton?.Interactable(mInputField1IsValid && mInputField2IsValid && (input==mInputField2.text));
      return input;
    }

    private string _OnInputFieldChanged2(string input)
    {
      mInputField2IsValid = _isValidPassword(input);
      mRegisterButton?.Interactable(mInputField1IsValid && mInputField2IsValid && (input==mInputField1.text));
      return input;
    }

    //入力開始
    private void _OnSelect1()
    {
      mInput1Guide?.SetActive(false);
    }
    //入力終了
    private void _OnDeselect1()
    {
      mInput1Guide?.SetActive(mInputField1.text.Length == 0);
    }
    //入力開始
    private void _OnSelect2()
    {
      mInput2Guide?.SetActive(false);
    }
    //入力終了
    private void _OnDeselect2()
    {
      mInput2Guide?.SetActive(mInputField2.text.Length == 0);
    }


    private void _OnOk(CButton b)
    {
      // Only field 1 is read; when OK was pressable it equalled field 2.
      mPassword = mInputField1.text;
      mResult = Result.Ok;
      mAnimation.PlayOut();
      CSound.PlaySE(CSnddef.SE_OK);
    }

    private void _OnCancel(CButton b)
    {
      mPassword = "";
      mResult = Result.Cancel;
      mAnimation.PlayOut();
      CSound.PlaySE(CSnddef.SE_CANCEL);
    }
  }

  /// <summary>
  /// Shows the rank, name and ID of recovered data and waits for OK or cancel. Three openers select
  /// different prefabs; all share the same buttons, animation and Sequence guard.
  /// </summary>
  public class CRecoverConfirmWindow : MonoBehaviour
  {
    public enum Result
    {
      None,
      Ok,
      Cancel,
    }
    
    private enum Sequence
    {
      Setup,
      Idle,
      Out,
    }

    public Result   mResult;

    private CButtonCtr mButtonControl;
    private CAnimation mAnimation;

    private Sequence  mSequence;
    private IRegisteredState mRegisteredState;

    /// <summary>
    /// When true, _OnCancel returns at once, so neither the cancel button nor the Android back key
    /// can close the window.
    /// </summary>
    private bool mDisableCancel;

    /// <summary>
    /// Hides the cancel button, replaces the detail text with a fixed message and sets
    /// mDisableCancel, so OK is the only way out.
    /// </summary>
    public static CRecoverConfirmWindow OpenConfirm(string id, CDeviceRecover.RecoverDetail detail, Transform root)
    {
      GameObject go = CResource.LoadPrefab("Window_Confirm_Cooperation_2.prefab", "Window_Confirm_Cooperation_2", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title);
      var window = go.AddComponent<CRecoverConfirmWindow>();
      go.transform.Find("window/Btn/button_cancel").gameObject.SetActive(false);
      (go.transform.Find("window/Text_details_01")).GetComponent<TMP_Text>().text = "以下のゲームデータを引き継ぎました。";
      window.mDisableCancel = true;
      window.Init(id, detail);
      return window;
    }

    public static CRecoverConfirmWindow OpenOverwrite(string id, CDeviceRecover.RecoverDetail detail, Transform root)
    {
      var window = CResource.LoadPrefab("Window_OverWrite_Cooperation.prefab", "Window_OverWrite_Cooperation", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title).
                                                        AddComponent<CRecoverConfirmWindow>();
      window.Init(id, detail);
      return window;
    }

    public static CRecoverConfirmWindow OpenDisable(string id, CDeviceRecover.RecoverDetail detail, Transform root)
    {
      var window = CResource.LoadPrefab("Window_Confirm_Cooperation_1.prefab", "Window_Confirm_Cooperation_1", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title).
                                                        AddComponent<CRecoverConfirmWindow>();
      window.Init(id, detail);
      return window;
    }

    /// <summary>
    /// Runs from the opener, right after AddComponent, and fills the rank, name and user ID labels
    /// under window/window_base.
    /// </summary>
    private void Init(string id, CDeviceRecover.RecoverDetail detail)
    {
      var window = transform.Find("window/window_base");
      // Writes the rank into its label as text.
      window.Find("Text_HeroRank/Text_HeroRank_ID").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", detail.rank);
      window.Find("Text_HeroName/Text_HeroName_Name").gameObject.GetComponent<TMP_Text>().text = detail.name;
      window.Find("Text_UserID/Text_UserID_ID").gameObject.GetComponent<TMP_Text>().text = id;
    }

    void Start()
    {
      // Resets the state; the buttons below act only once mSequence reaches Idle at the end of
      // Start.
      mSequence = Sequence.Setup;
      mResult = Result.None;

      var window = transform.Find("window");

      mButtonControl = new CButtonCtr();
      mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
      // The Android back key is routed to the same cancel handler with a null button.
      mButtonControl.AddButton("cancel", window.Find("Btn/button_cancel").gameObject, _OnCancel).
                      SetAndroidBackKey(()=>{_OnCancel(null);});
      mButtonControl.AddButton("ok", window.Find("Btn/button_ok").gameObject, _OnOk);
      mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>(), false);

      mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
      mAnimation.PlayIn();

      mSequence = Sequence.Idle;
    }

    void Update()
    {
      mButtonControl.Update();
    }

    private void _OnCancel(CButton b)
    {
      if (mDisableCancel) {return;}
      // Only the first press while Idle counts. Setting Out below makes any later OK or cancel
      // press return early.
      if (mSequence != Sequence.Idle){return;}
      CSound.PlaySE(CSnddef.SE_CANCEL);
      mResult = Result.Cancel;

      mSequence = Sequence.Out;
      mAnimation.PlayOut();
    }

    private void _OnOk(CButton b)
    {
      if (mSequence != Sequence.Idle){return;}
      CSound.PlaySE(CSnddef.SE_OK);
      mResult = Result.Ok;

      mSequence = Sequence.Out;
      mAnimation.PlayOut();
    }

    /// <summary>
    /// Waits until a handler leaves Idle, then for the result and the out animation, then hides the
    /// window; Destroy is still needed to remove it.
    /// </summary>
    public IEnumerator Exec()
    {
      yield return new WaitUntil(()=>mSequence!=Sequence.Idle);
      yield return new WaitWhile(()=>mAnimation.IsPlaying());

      yield return new WaitWhile(()=>mResult==Result.None);
      yield return null;
      yield return new WaitWhile(()=>mAnimation.IsPlaying());
      // The window is deactivated here, not destroyed.
      gameObject.SetActive(false);
    }

    public void Destroy()
    {
      Destroy(gameObject);
    }
  }

  /// <summary>
  /// Lets the player choose password registration or cancel. IRegisteredState controls the "done"
  /// markers shown on each option.
  /// </summary>
  public class CSelectRegisterMethod : MonoBehaviour
  {
    public enum Result
    {
      None,
      Password,
      TORVATRAAccount,
      Cancel,
    }
    
    private enum Sequence
    {
      Setup,
      Idle,
      Out,
    }

    public Result   mResult;

    private CButtonCtr mButtonControl;
    private CAnimation mAnimation;

    private Sequence  mSequence;
    private IRegisteredState mRegisteredState;

    /// <summary>
    /// The parent supplies the registration status that Start reads, so it must be non-null.
    /// </summary>
    public static CSelectRegisterMethod Open(IRegisteredState parent, Transform root)
    {
      var window = CResource.LoadPrefab("Window_Select_Cooperation.prefab", "Window_Select_Cooperation", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title).
                                                        AddComponent<CSelectRegisterMethod>();
    // Stores the parent before Start runs, which reads it to set the markers.
    window.Init(parent);
      return window;
    }

    private void Init(IRegisteredState parent) {
      mRegisteredState = parent;
    }

    void Start()
    {
      mSequence = Sequence.Setup;
      mResult = Result.None;

      var window = transform.Find("window");

      mButtonControl = new CButtonCtr();
      mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
      mButtonControl.AddButton("cancel", window.Find("Btn/button_cancel").gameObject, _OnCancel).
                      SetAndroidBackKey(()=>{_OnCancel(null);});
      mButtonControl.AddButton("pw", window.Find("Btn_Use_Password").gameObject, _OnPassword);
      mButtonControl.AddButton("torvatra", window.Find("Btn_Use_Survice").gameObject, _OnTorvatraAccount);

      // Each "done" label is shown only when the parent reports that method as already registered.
      window.Find("Btn_Use_Password/Text_Done_1").gameObject.SetActive(mRegisteredState.IsAlreadyRegisteredPassword());
      window.Find("Btn_Use_Survice/Text_Done_2").gameObject.SetActive(mRegisteredState.IsAlreadyRegisteredTORVATRAAccount());
      // The service button and its detail text are hidden. Only the password button, the cancel
      // button and the back key stay reachable.
      window.Find("Btn_Use_Survice").gameObject.SetActive(false);
      window.Find("Text_details_2").gameObject.SetActive(false);

      mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>(), false);

      mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
      mAnimation.PlayIn();

      mSequence = Sequence.Idle;
    }

    void Update()
    {
      mButtonControl.Update();
    }

    private void _OnCancel(CButton b)
    {
      // Ignores presses outside Idle, so a second press during the out animation changes nothing.
      if (mSequence != Sequence.Idle){return;}
      CSound.PlaySE(CSnddef.SE_CANCEL);
      mResult = Result.Cancel;

      mSequence = Sequence.Out;
      mAnimation.PlayOut();
    }

        /// <summary>
        /// Records the password choice and closes the window, guarded like cancel.
        /// </summary>
        private void _OnPassword(CButton b)
    {
      if (mSequence != Sequence.Idle){return;}
      CSound.PlaySE(CSnddef.SE_OK);
      mResult = Result.Password;

      mSequence = Sequence.Out;
      mAnimation.PlayOut();
    }

        private void _OnTorvatraAccount(CButton b)
    {
      if (mSequence != Sequence.Idle){return;}
      CSound.PlaySE(CSnddef.SE_OK);
      mResult = Result.Cancel;

      mSequence = Sequence.Out;
      mAnimation.PlayOut();
    }

    /// <summary>
    /// Same ending as CRecoverConfirmWindow.Exec: it deactivates the window after the out
    /// animation, and the caller reads mResult and calls Destroy.
    /// </summary>
    public IEnumerator Exec()
    {
      yield return new WaitUntil(()=>mSequence!=Sequence.Idle);
      yield return new WaitWhile(()=>mAnimation.IsPlaying());

      yield return new WaitWhile(()=>mResult==Result.None);
      yield return null;
      yield return new WaitWhile(()=>mAnimation.IsPlaying());
      gameObject.SetActive(false);
    }

    public void Destroy()
    {
      Destroy(gameObject);
    }
  }
}
