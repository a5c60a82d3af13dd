/*
 * Runs one stage of an escape game. Start shows the ad banners, loads the "UI" and "OtherUI"
 * scenes, runs IInit and then IFadeEnd; only after that does Update pass input on. IInit finds the
 * child managers and links UI callbacks, and GameInit reads act settings and subscribes to
 * ninja-tool, tutorial and menu events. The EventLock overloads switch collisions, toolbars, items
 * and tools on or off together for dialogs and transitions. Background close-ups keep a stack of
 * earlier tags, so each close goes back one level. Clearing or destroying the stage ends in
 * FinishProcessing, which saves, drops event subscribers, wipes Session and unloads assets.
 */
using UnityEngine;
using System.Collections;

using UI;
using GameExtention;
using EscapeSystem;
using EscapeSystem.ObjReference;

using AdExtension;

/// <summary>
/// Subclasses fill in the empty virtual hooks (Save, ItemUpEvent, MoveButtonSwitch, the Ningu
/// handlers, BgMovedEvent) for stage-specific logic; IInit passes the singleton Instance to each
/// manager it initialises.
/// </summary>
public class BaseGameManager : Singleton<BaseGameManager>
{
	/// <summary>
	/// Set only at the end of IFadeEnd; Update and OnApplicationPause do nothing before then.
	/// </summary>
	public bool IsInit { get; private set; }

    public UIManager GetUIManager { get; private set; }
    public CameraController GetCameraCon { get; private set; }
    public InputEventTrigger GetInputEvent { get; private set; }
    public BgObjManager GetBgObj { get; private set; }
    public UpScreenManager GetUpScreen { get; private set; }
    public ItemManager GetItem { get; private set; }
    protected ObjReferenceGroup GetObjReference { get; private set; }
    public UIStageClear GetClear { get; private set; }
    

    public bool IsPause { get; private set; }

    public bool IsCleared { get; protected set; }

    protected EscapeDoor GetEscapeDoor { get; private set; }
    public UITextWindow GetTextWindow { get; private set; }
    public UIToolBar GetToolBar { get; private set; }
    public UIMenu GetMenu { get; private set; }
    public UIHint GetHint { get; private set; }

    public float bgheight { get; private set; }

    public UICharaSwitchButton GetCharaSwitch { get; private set; }
    
    /// <summary>
    /// When a subclass assigns this, IEscapeDoorOpen runs it to completion before the door opens.
    /// </summary>
    protected IEnumerator escapedoor_event;

    /// <summary>
    /// Filled in GameInit from the active scene ID with the "stage_" prefix; used as the level for
    /// the _Stage text variants and for GetItemSerif with an explicit calltag.
    /// </summary>
    protected string st_leveltag;

    /// <summary>
    /// True only when the act setting "clearanima" is exactly "on".
    /// </summary>
    protected bool clearanima;
    
    /// <summary>
    /// Random value between the two comma-separated bounds of the act setting "fadetime", fixed
    /// once in GameInit.
    /// </summary>
    protected float fadetime;

    /// <summary>
    /// Set by UpShowEvent and cleared by UpAllCloseEvent.
    /// </summary>
    bool isup;

    /// <summary>
    /// Taken from GetBgObj.GetUpFrame in GameInit; shown together with a background close-up and
    /// hidden when the close-ups end.
    /// </summary>
    [HideInInspector]
    public BgObjEvent upframe;

    /// <summary>
    /// The null checks let this run even if the object is destroyed before GameInit has subscribed
    /// anything.
    /// </summary>
    void OnDestroy()
    {
        FinishProcessing();
        if (GetUpScreen != null) { GetUpScreen.OnAllClose -= UpAllCloseEvent; }
        if (Ningu != null)
        {
            Ningu.OnPress -= OnNinguPress;
            Ningu.OnDragDropMove -= OnNinguMove;
            Ningu.OnDragDropRelease -= OnNinguRelease;
        }
    }

    void FinishProcessing()
    {
        Save();

        // Clearing the events drops every outside subscriber, so they are not called after
        // cleanup.
        OnBgShowEvent = null;
        OnBgCloseEvent = null;
        OnAllBgCloseEvent = null;

        // Session is wiped first, so the forced collection and UnloadUnusedAssets can also free
        // what it held.
        Session.AllDelete();
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }



	IEnumerator Start()
	{
        if (AdManager.Instance != null)
        {
            AdManager.Instance.Init();
            AdManager.Instance.BannerShow("上段バナー");
            AdManager.Instance.BannerShow("下段バナー");
        }
		// Both scenes must be loaded before IInit, which looks up root objects inside "UI" and
		// "OtherUI".
		yield return SceneMerge.AddLoadSceneAsync("UI");
        yield return SceneMerge.AddLoadSceneAsync("OtherUI");
        yield return StartCoroutine(IInit());
        yield return StartCoroutine(IFadeEnd());

        // Runs after IFadeEnd, once IsInit is true.
        GetUIManager.ToolBar.BottombarActiveSwitch();
	}

	protected virtual void Update()
	{
		if (!IsInit) { return; }
		// Input is ignored while a camera fade is running.
		if (!CameraFade.IsActive) { GetInputEvent.InputUpdate(); }
	}

	/// <summary>
	/// GetComponentInChildren(true) also finds inactive children. The lookups here are
	/// null-checked, but GameInit dereferences GetUpScreen, GetUIManager, GetBgObj and Ningu
	/// without checks, so these must exist in the scene.
	/// </summary>
	protected virtual IEnumerator IInit()
	{
		GetCameraCon = transform.GetComponentInChildren<CameraController>(true);
		if (GetCameraCon != null)
		{
			GetCameraCon.Init();
		}

		GetBgObj = transform.GetComponentInChildren<BgObjManager>(true);
		if (GetBgObj != null)
		{
			// Background init is awaited in full before the UI and the other managers are set up.
			yield return StartCoroutine(GetBgObj.Init());
		}

		GetUpScreen = transform.GetComponentInChildren<UpScreenManager>(true);

		GetUIManager = SceneMerge.GetSceneRootObject<UIManager>("UI");
		if (GetUIManager != null)
		{
			GetUIManager.Init(Instance);
			GetUIManager.ToolBar.SetBgMoveDelegate(BgMovedEvent);

            GetToolBar = GetUIManager.ToolBar;
			GetClear = GetUIManager.GetStageClear;
            GetMenu = GetUIManager.GetMenu;

            GetToolBar.Topbar.Home.SetEvent(OnMenu);
		}

		GetHint = SceneMerge.GetSceneRootObject<UIHint>("OtherUI");
		if (GetHint != null)
		{
			// Showing the hint silently closes any open text window and locks everything, bottom
			// bar included; closing it unlocks again.
			GetHint.OnShow += () =>
			{
                if (GetTextWindow != null && GetTextWindow.IsActive)
                {
                    GetTextWindow.OnClose_NoSound();
                }
                EventLock(true, true);
            };
			GetHint.OnClose += () => EventLock(false, true);
			GetHint.Init();
			// GetToolBar stays null when the UI scene has no UIManager, so the hint button is
			// wired only if the toolbar exists.
			if (GetToolBar != null) { GetToolBar.Topbar.hint_button.AddEvent(GetHint.Show); }
		}

		if (GetUpScreen != null)
		{
			GetUpScreen.Init(Instance);
		}
		GetInputEvent = transform.GetComponentInChildren<InputEventTrigger>(true);
		if (GetInputEvent != null)
		{
			GetInputEvent.Init(Instance);
		}
		GetItem = transform.GetComponentInChildren<ItemManager>(true);
		if (GetItem != null)
		{
			GetItem.Init(Instance, ItemUpEvent);
		}
		GetEscapeDoor = transform.GetComponentInChildren<EscapeDoor>(true);

		// Each save-aware child applies its stored data before GameInit runs.
		SaveDataToObj[] saveobj = transform.GetComponentsInChildren<SaveDataToObj>(true);
		for (int i = 0; i < saveobj.Length; i++) { saveobj[i].DataSet(); }

		GameInit();

		yield return null;
	}

	/// <summary>
	/// When the fade is locked, the lock is released and the coroutine waits for the fade to end,
	/// so IsInit turns true only after the opening fade.
	/// </summary>
	protected virtual IEnumerator IFadeEnd()
	{
        if (CameraFade.IsFadeLock)
        {
            CameraFade.IsFadeLock = false;
            yield return new WaitWhile(() => CameraFade.IsActive);           
        }
        IsInit = true;
    }

	/// <summary>
	/// The IsPause guards make repeated pause or resume calls save and pause audio once only. On
	/// resume an interstitial is shown unless the stage is cleared; if the hint or menu is open, no
	/// ad is shown and AdInterstitial.IsExclusion is reset.
	/// </summary>
	protected virtual void OnApplicationPause(bool pauseStatus)
	{
		if (!IsInit) { return; }
		if (pauseStatus)
		{
			if (!IsPause)
			{
				IsPause = true;
				Save();
				AudioController.PauseMusic(0f);
				AudioController.PauseAll(0f);
			}
		}
		else
		{
			if (IsPause)
			{
				IsPause = false;
				issave = false;

                if (AdInterstitial.Instance != null && !IsCleared)
                {
                    if (GetHint.IsActive || GetUIManager.GetMenu.IsActive)
                    {
                        if (AdInterstitial.IsExclusion) { AdInterstitial.IsExclusion = false; }
                    }
                    else { AdInterstitial.Instance.InterstitialShow(); }
                }

                AudioController.UnpauseMusic(0f);
				AudioController.UnpauseAll(0f);
			}
		}
	}
	void OnApplicationQuit()
	{
		Save();
	}

	bool issave;

	void GameInit()
	{
		issave = false;

		// OnShow is assigned, which replaces any earlier handler, while OnAllClose is added with
		// += and removed in OnDestroy.
		GetUpScreen.OnShow = UpShowEvent;
		GetUpScreen.OnAllClose += UpAllCloseEvent;

		GetTextWindow = GetUIManager.GetComponentInChildren<UITextWindow>();

		st_leveltag = SceneMerge.GetActiveSceneID("stage_");
		upframe = GetBgObj.GetUpFrame;

		GetUIManager.ToolBar.SetBgUpCloseEvent(OnBgUpClose);

		clearanima = Act.ActData.GetString("clearanima") == "on";

		string timerandom = Act.ActData.GetString("fadetime");
		float tr_start = 0f, tr_end = 0f;
		// Example: "1.5,3" gives tr_start 1.5 and tr_end 3, so fadetime falls between 1.5 and 3; a
		// part that fails to parse becomes 0, and index 1 requires a comma in the setting.
		float.TryParse(timerandom.Split(',')[0], out tr_start);
		float.TryParse(timerandom.Split(',')[1], out tr_end);
		fadetime = Random.Range(tr_start, tr_end);

        Ningu = GetUIManager.GetComponentInChildren<UINingu>();
        // These subscriptions are undone in OnDestroy.
        Ningu.OnPress += OnNinguPress;
        Ningu.OnDragDropMove += OnNinguMove;
        Ningu.OnDragDropRelease += OnNinguRelease;

        Tutorial = SceneMerge.GetSceneRootObject<UITutorial>("OtherUI");
        // The lock is released one frame after the tutorial closes, so the tap that closed it is
        // not also handled in the same frame.
        Tutorial.OnCloseEvent += () => StartCoroutine(IOneFrameLockRelease());

        if (GetMenu != null)
        {
            // Opening the tutorial from the menu closes the menu without sound and locks input;
            // the OnCloseEvent handler above unlocks it.
            GetMenu.OnTutorial += () =>
            {
                GetMenu.MenuClose_NoSE();
                EventLock(true, true);
                Tutorial.Show();
            };
        }      
    }

    IEnumerator IOneFrameLockRelease()
    {
        yield return null;
        EventLock(false, true);
    }

    protected virtual void OnMenu()
    {
        GetUIManager.GetMenu.OnMenu();
    }

	protected virtual void UpShowEvent()
	{
		if (!isup)
		{
			isup = true;
		}
		// The back button is hidden while a close-up screen is open.
		if (GetUIManager.ToolBar.Bottombar.back.IsActive) { GetUIManager.ToolBar.Bottombar.back.IsActive = false; }
	}

	protected virtual void UpCloseEvent(string upobjtag) { }
	protected virtual void UpAllCloseEvent()
	{
		isup = false;

		// The back button returns only when no background close-up is open and the current
		// background is one of the tags that IsBackHide allows.
		if (!IsBgUp && !IsBackHide(GetBgObj.GetBgTag)) { GetUIManager.ToolBar.Bottombar.back.IsActive = true; }
	}

    protected void OnBgMove(int nowbgid)
    {
        StartCoroutine(IBgMove(nowbgid));
    }

	//指定ステージへ移動する
    IEnumerator IBgMove(int nowbgid)
    {
        // The fade length is a quarter of the move sound's clip length, e.g. a 1 s clip gives 0.25
        // s, or 0.0625 s when no clip plays. The background is switched inside the fade callback,
        // and the unlock waits one frame after the fade.
        EventLock(true, true);   

		CameraFade.IsLoadingTextShow = false;
        AudioObject audioclip = AudioController.Play("btn_move");
        float cliplength = audioclip != null ? audioclip.clipLength : 0.25f;
        yield return CameraFade.Trans(cliplength / 4f, 0f, () =>
        {
            GetBgObj.EventGroupActive(nowbgid);
            GetToolBar.SetLocation();
        });

		yield return null;
        EventLock(false, true);
        // Listeners receive the location label that was updated during the fade.
        if (OnFadeMove != null) { OnFadeMove(GetToolBar.Topbar.BgTagLabel); }
    }

    public virtual void StageLeftMove(string bgtag) { }

    public virtual void StageRightMove(string bgtag) { }

    public event System.Action<string> OnFadeMove;

    public virtual void BgMovedEvent(string bgtag) { }

    protected virtual void ItemUpEvent(string itemuptag)
    {

    }

	public virtual void UpScreenClose()
	{
		GetUpScreen.Close();
	}

    protected void ActiveChange(BgObjEvent defaultobj, BgObjEvent newobj)
    {
        defaultobj.IsActive = false;
        newobj.IsActive = true;
    }

    protected virtual void EscapeDoorOpen(bool isfirst = true)
    {
        // Toolbars, background collisions and the close-up camera are turned off at once, before
        // any door event runs.
        GetUIManager.ToolBar.IsToolBarActive(ToolBarType.All, false);     
        GetBgObj.IsCollLock = true;
        GetCameraCon.GetUpCamera.IsActive = false;
        StartCoroutine(IEscapeDoorOpen(isfirst));
    }

    IEnumerator IEscapeDoorOpen(bool isfirst)
    {
        if (escapedoor_event != null)
        {
            yield return StartCoroutine(escapedoor_event);
        }
        GetEscapeDoor.Open(isfirst);
    }

    public void EventLock(ToolBarType toolbar, bool islock)
    {
        // Background collision is changed only while no close-up screen is up.
        if (!GetUpScreen.IsUp) { GetBgObj.IsColl = islock; }
        GetUpScreen.IsCollLock = islock;
        GetTextWindow.IsLock = islock;

        GetUIManager.ToolBar.IsToolBarActive(toolbar, !islock);

        // The close-up screen's close button takes priority over the background close-up's close
        // button.
        if (GetUpScreen.IsUp) { GetToolBar.Bottombar.UpClose.IsActive = !islock; }
        else if (IsBgUp) { GetUIManager.ToolBar.Bottombar.BgUpClose.IsActive = !islock; }
        
        // Unlike the bool overloads, this one also locks the text window and acts on the chosen
        // toolbar, but does not touch Ningu or close the text window.
        GetUIManager.ToolBar.IsToolBarCollActive(toolbar, !islock);

        GetItem.IsItemColl(!islock);
    }

    public void EventLock(bool islock, bool isbottom)
    {
        // Any open text window is closed silently first. isbottom true shows or hides the bottom
        // bar and its close buttons; false only switches its collisions. Top bar collisions, items
        // and Ningu follow islock in both cases.
        if (GetTextWindow.IsActive) { GetTextWindow.OnClose_NoSound(); }

        if (!GetUpScreen.IsUp) { GetBgObj.IsColl = islock; }
        GetUpScreen.IsCollLock = islock;
    

        if (isbottom) {
            if (GetUpScreen.IsUp) { GetUIManager.ToolBar.Bottombar.UpClose.IsActive = !islock; }
            else if (IsBgUp) { GetUIManager.ToolBar.Bottombar.BgUpClose.IsActive = !islock; }
            GetUIManager.ToolBar.IsToolBarActive(ToolBarType.Bottom, !islock);
        }
        else { GetUIManager.ToolBar.IsToolBarCollActive(ToolBarType.Bottom, !islock); }
        GetUIManager.ToolBar.IsToolBarCollActive(ToolBarType.Top, !islock);
        GetItem.IsItemColl(!islock);
        Ningu.IsLock = islock;
    }

    /// <summary>
    /// Same as EventLock(islock, false): the bottom bar stays visible and only its collisions
    /// change.
    /// </summary>
    public void EventLock(bool islock)
    {
        EventLock(islock, false);
    }

    /// <summary>
    /// Unlocks one frame later, e.g. after the frame in which a window was closed.
    /// </summary>
    protected IEnumerator IEventLockRelease(bool isbottom)
    {
        yield return null;
        EventLock(false, isbottom);
    }

    protected IEnumerator IEventLockRelease()
    {
        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// Gives the item tied to upobjtag and then opens that close-up screen.
    /// </summary>
    public void DataSet(string itemname, string upobjtag)
    {
        GetItem.ItemGet(itemname, upobjtag, true);
        GetUpScreen.Show(upobjtag);
    }

    /// <summary>
    /// Each TextWindow wrapper returns the window's Coroutine so callers can yield until the text
    /// ends; _Stage uses st_leveltag and _Common uses the fixed common level.
    /// </summary>
    public Coroutine TextWindowShow_Stage(string calltag)
    {
        return GetTextWindow.OnShow(st_leveltag, calltag);
    }

    public Coroutine TextWindowShow_Common(string calltag)
    {
        return GetTextWindow.OnShow("共通", calltag);
    }

    public Coroutine TextWindowShow(string leveltag, string calltag)
    {
        return GetTextWindow.OnShow(leveltag, calltag);
    }
    public Coroutine TextWindowShow(string leveltag, string calltag, bool issendbutton)
    {
        return GetTextWindow.OnShow(leveltag, calltag, issendbutton);
    }
    public Coroutine TextWindowShow(string leveltag, string calltag, float waittime)
    {
        return GetTextWindow.OnShow(leveltag, calltag, waittime);
    }
    public Coroutine TextWindowShow(bool isauto, string leveltag, string calltag)
    {
        return GetTextWindow.OnShow(isauto, leveltag, calltag);
    }

    /// <summary>
    /// The Event variants call OnEventShow rather than OnShow.
    /// </summary>
    public Coroutine TextWindowEventShow(string leveltag, string calltag)
    {
        return GetTextWindow.OnEventShow(leveltag, calltag);
    }

    public Coroutine TextWindowEventShow_Stage(string calltag)
    {
        return GetTextWindow.OnEventShow(st_leveltag, calltag);
    }

    public Coroutine TextWindowEventShow_Common(string calltag)
    {
        return GetTextWindow.OnEventShow("共通", calltag);
    }

    /// <summary>
    /// Called from FinishProcessing, on pause and on quit; the base version saves nothing.
    /// </summary>
    protected virtual void Save()
    {
        
    }


    public UINingu Ningu { get; private set; }

    public UITutorial Tutorial { get; private set; }

    



    /// <summary>
    /// The one-second fade runs IFadeEvent while the screen is covered; afterwards the banners are
    /// hidden and the rectangle ad is shown.
    /// </summary>
    public virtual IEnumerator IStageClear(System.Action fadeevent)
    {
        if (AdManager.Instance != null) { AdManager.Instance.BannerHide(); }

        CameraFade.IsLoadingTextShow = false;
        yield return CameraFade.Trans(1f, string.Empty, IFadeEvent(fadeevent));
        if (AdManager.Instance != null)
        {
            AdManager.Instance.BannerHide();
            AdManager.Instance.RectangleShow("レクタングル");
        }
    }

    public IEnumerator IDustClean()
    {
        // Set first, so later calls to BgUp, BgUpClose, AllBgUpClose and the pause handler skip
        // their ad changes.
        IsCleared = true;

        bgtags.TrimExcess();

        yield return GetBgObj.IClean();
        yield return GetUpScreen.IDestroy();
        yield return ObjectPool.Instance.IAllRemove();

        FinishProcessing();

        yield return null;
    }

    /// <summary>
    /// The callback runs one frame after the full cleanup.
    /// </summary>
    public IEnumerator IDustClean(System.Action action)
    {
        yield return IDustClean();
        yield return null;
        if (action != null) { action(); }
    }

    /// <summary>
    /// The caller's fadeevent runs before the close-up screen and the pooled objects are removed.
    /// </summary>
    IEnumerator IFadeEvent(System.Action fadeevent)
    {
        if (fadeevent != null) { fadeevent(); }

        yield return GetUpScreen.IDestroy();
        yield return ObjectPool.Instance.IAllRemove();
        bgtags.TrimExcess();

        if (AdManager.Instance != null) { AdManager.Instance.BannerHide(); }
    }

    public void StageActiveChange(string location, string stagetag)
    {
        // The toolbar takes the location passed in, and the top label takes the name from GetBgObj
        // after activation.
        GetBgObj.ActiveStage(location, stagetag);
        GetUIManager.ToolBar.MovedLocation(location);
        GetUIManager.ToolBar.Topbar.BgNameLabel = GetBgObj.GetLocationName;
    }

    /// <summary>
    /// Touches only items, bottom bar visibility and top bar collisions; background and close-up
    /// collisions are left as they are.
    /// </summary>
    public void ButtonLock(bool islock)
    {
        GetItem.IsItemColl(!islock);
        GetUIManager.ToolBar.IsToolBarActive(ToolBarType.Bottom, !islock);
        GetUIManager.ToolBar.IsToolBarCollActive(ToolBarType.Top, !islock);
    }

    public void BgMove(string stagetag, string bgtag)
    {
        GetBgObj.ActiveStage(stagetag, bgtag);

        // The toolbar is updated from the tag GetBgObj reports after activation, not from the
        // arguments.
        GetUIManager.ToolBar.MovedLocation(GetBgObj.GetBgTag);
        GetUIManager.ToolBar.BottombarActiveSwitch();
    }

    public bool IsBgUp { get; private set; }
    /// <summary>
    /// Tag of the background close-up on screen; empty when none is open.
    /// </summary>
    public string StageTag { get; private set; }

    /// <summary>
    /// Close-up history. Example: BgUp("A"), BgUp("B"), BgUp("C") leaves [A, B] with StageTag C;
    /// OnBgUpClose shows B, then A, then with an empty stack BgUpClose ends the close-up. A tag
    /// already on the stack is not pushed again.
    /// </summary>
    StackString bgtags = new StackString();

    public void BgUp(string stagetag)
    {
        if (!string.IsNullOrEmpty(StageTag) && !bgtags.Contains(StageTag)) {
            bgtags.Push(StageTag);
        }
        BgShow(stagetag);

        if (!IsBgUp) { IsBgUp = true; }

        // While a close-up is open the arrows are hidden, its close button is shown, and unless
        // cleared the lower banner swaps to its UP variant.
        GetToolBar.Bottombar.IsArrowActive(UIBottombar.ArrowType.All, false);
        GetToolBar.Bottombar.BgUpClose.IsActive = true;

        if (AdManager.Instance != null && !IsCleared)
        {
            AdManager.Instance.BannerHide("下段バナー");
            AdManager.Instance.BannerShow("下段バナーUP");
        }
    }

    public void SelectBgShow(string stagetag)
    {
        // The history is cleared first, so closing this close-up leaves it at once.
        StageTag = string.Empty;
        bgtags.Clear();
        GetBgObj.LocationHide("アップ");
        BgUp(stagetag);
    }

    void BgShow(string stagetag)
    {
        if (GetUIManager.ToolBar.Bottombar.back.IsActive) { GetUIManager.ToolBar.Bottombar.back.IsActive = false; }
        if (GetTextWindow.IsActive) { GetTextWindow.OnClose_NoSound(); }
        if (!upframe.IsActive) { upframe.IsActive = true; }
        StageTag = stagetag;
        GetBgObj.Show(stagetag);
        // nowbgup is kept so UpToBgUpSwitch can hide or show this group later.
        nowbgup = GetBgObj.NowBgUp;

        if (OnBgShowEvent != null) { OnBgShowEvent(stagetag); }
    }

    public delegate void BgEvent(string bgtag);
    public event BgEvent OnBgShowEvent;
    public event BgEvent OnBgCloseEvent;
    public event BgEvent OnAllBgCloseEvent;

    BgObjGroup nowbgup;

    public void OnBgUpClose()
    {
        if (bgtags.Count >= 1)
        {
            if (GetTextWindow.IsActive) { GetTextWindow.OnClose_NoSound(); }

            // The close event gets the tag being left, before the previous tag is popped.
            if(OnBgCloseEvent != null){ OnBgCloseEvent(StageTag);}

            string tag = bgtags.Pop();
            StageTag = tag;
            GetBgObj.Show(tag);
            nowbgup = GetBgObj.NowBgUp;
        }
        else
        {
            BgUpClose();
        }
    }

    /// <summary>
    /// Resets all close-up state. Arrows come back when the toolbar has an arrow action type;
    /// otherwise the subclass's MoveButtonSwitch decides. The banners swap back and the back button
    /// follows the same rule as UpAllCloseEvent.
    /// </summary>
    void BgUpClose()
    {
        if (GetTextWindow.IsActive) { GetTextWindow.OnClose_NoSound(); }

        if(OnBgCloseEvent != null){OnBgCloseEvent(StageTag);}

        StageTag = string.Empty;
        GetBgObj.LocationHide("アップ");
        nowbgup = null;
        if (upframe.IsActive) { upframe.IsActive = false; }
        IsBgUp = false;
        bgtags.Clear();

        GetToolBar.Bottombar.BgUpClose.IsActive = false;
        if(GetToolBar.GetArrowActionType != ArrowActionType.None)
        {
            GetToolBar.Bottombar.IsArrowActive(UIBottombar.ArrowType.All, true);
            GetToolBar.BottombarActiveSwitch();
        }
        else
        {
            MoveButtonSwitch();
        }

        if (AdManager.Instance != null && !IsCleared)
        {
            AdManager.Instance.BannerHide("下段バナーUP");
            AdManager.Instance.BannerShow("下段バナー");
        }

        if (!GetUpScreen.IsUp && !IsBackHide(GetBgObj.GetBgTag)) { GetUIManager.ToolBar.Bottombar.back.IsActive = true; }
    }

    /// <summary>
    /// Same steps as BgUpClose, but it fires OnAllBgCloseEvent instead of OnBgCloseEvent and is
    /// public.
    /// </summary>
    public void AllBgUpClose()
    {
        if (GetTextWindow.IsActive) { GetTextWindow.OnClose_NoSound(); }

        if (OnAllBgCloseEvent != null) { OnAllBgCloseEvent(StageTag); }

        StageTag = string.Empty;
        GetBgObj.LocationHide("アップ");
        nowbgup = null;
        if (upframe.IsActive) { upframe.IsActive = false; }
        IsBgUp = false;
        bgtags.Clear();

        GetToolBar.Bottombar.BgUpClose.IsActive = false;
        if (GetToolBar.GetArrowActionType != ArrowActionType.None)
        {
            GetToolBar.Bottombar.IsArrowActive(UIBottombar.ArrowType.All, true);
            GetToolBar.BottombarActiveSwitch();
        }
        else
        {
            MoveButtonSwitch();
        }

        if (AdManager.Instance != null && !IsCleared)
        {
            AdManager.Instance.BannerHide("下段バナーUP");
            AdManager.Instance.BannerShow("下段バナー");
        }

        if (!GetUpScreen.IsUp && !IsBackHide(GetBgObj.GetBgTag)) { GetUIManager.ToolBar.Bottombar.back.IsActive = true; }
    }

    /// <summary>
    /// isupshow true hides the background close-up and its frame under an opening close-up screen;
    /// false shows them again through BgShow, which fires OnBgShowEvent again. Nothing happens when
    /// no close-up is recorded or the group is already in the wanted state.
    /// </summary>
    public void UpToBgUpSwitch(bool isupshow)
    {
        if (nowbgup != null)
        {
            if (GameObjectExtention.IsActive(nowbgup.CacheGameObject) == isupshow)
            {
                if (isupshow) { nowbgup.CacheGameObject.SetActive(false); }
                else { BgShow(StageTag); }
            }
            if (upframe.IsActive == isupshow) { upframe.IsActive = !isupshow; }
        }
    }

	protected virtual IEnumerator IGetItemEvent()
	{
		EventLock(true, true);
		GetUpScreen.AllClose(false);
		AllBgUpClose();
		// Locked again because AllBgUpClose may turn arrows and the back button back on.
		EventLock(true, true);
		// Random.Range with ints excludes the upper bound, so the tag ends in _1 or _2.
		string calltag = PublicMethod.StringBuild("アイテム入手時_", Random.Range(1, 3));
		yield return TextWindowEventShow("共通", calltag);
		EventLock(false, true);
	}

	protected void GetItemSerif(string savetag)
	{
		GetItemSerif(savetag, null);
	}

	protected void GetItemSerif(string savetag, string calltag)
	{
		// The line plays only the first time for each savetag in Session. A null or empty calltag
		// picks a random common line; otherwise the stage level is used.
		if (!Session.GetBool(savetag))
		{
			Session.SetBool(savetag, true);
			GetUpScreen.AllClose(false);
			AllBgUpClose();

			string level = string.Empty;
			if (string.IsNullOrEmpty(calltag))
			{
				level = "共通";
				calltag = PublicMethod.StringBuild("アイテム入手時_", Random.Range(1, 3));
			}
			else { level = st_leveltag; }
			TextWindowShow(level, calltag);
		}
	}

    protected IEnumerator IInputSerif(bool issuccess)
    {
		// Ends in _1 or _2, picked the same way as the item lines.
		string calltag = issuccess ? "入力_正解_" : "入力_間違う_";
        calltag = PublicMethod.StringBuild(calltag, Random.Range(1, 3));
        yield return TextWindowEventShow("共通", calltag);
    }

	protected virtual void MoveButtonSwitch()
	{
		
	}

    public bool IsBackHide(string stagetag)
    {
        // True for every tag except the five listed, so the back button appears only on those
        // backgrounds.
        return stagetag != "1Fの廊下" && stagetag != "2Fの廊下" && stagetag != "倉庫" && stagetag != "大広間" && stagetag != "隠し部屋";
    }

    public bool IsLeftArrowHide(string stagetag)
    {
        // The left arrow shows only on "地下の廊下"; the right arrow below is always hidden.
        return stagetag != "地下の廊下";
    }

    public bool IsRightArrowHide(string stagetag)
    {
        return true;
    }

    public void ArrowButtonSwitch()
    {
        GetToolBar.Bottombar.LeftArrow.IsActive = !IsLeftArrowHide(GetBgObj.GetBgTag);
        GetToolBar.Bottombar.RightArrow.IsActive = !IsRightArrowHide(GetBgObj.GetBgTag);
    }

    protected virtual void OnNinguPress(DragDropNingu item)
    {
        // Each tool opens its own scroll. An index past the last tool opens nothing but still
        // reaches ItemUpEvent.
        if (item.IsIndexCheck(UINingu.Index.口寄せ)) { GetUpScreen.Show(false, "口寄せ(忍具)"); }
        else if (item.IsIndexCheck(UINingu.Index.木遁)) { GetUpScreen.Show(false, "木遁(忍具)"); }
        else if (item.IsIndexCheck(UINingu.Index.手裏剣)) { GetUpScreen.Show(false, "手裏剣(忍具)"); }
        else if (item.IsIndexCheck(UINingu.Index.忍者刀)) { GetUpScreen.Show(false, "忍者刀(忍具)"); }
        else if (item.IsIndexCheck(UINingu.Index.水遁)) { GetUpScreen.Show(false, "水遁(忍具)"); }
        else if (item.IsIndexCheck(UINingu.Index.火遁)) { GetUpScreen.Show(false, "火遁(忍具)"); }
        else if (item.IsIndexCheck(UINingu.Index.風遁)) { GetUpScreen.Show(false, "風遁(忍具)"); }
        // Example: index 3 gives the tag "忍具3".
        ItemUpEvent(PublicMethod.StringBuild("忍具", item.Index));
    }

    protected virtual void OnNinguMove(GameObject hitobj, DragDropNingu item)
    {
        
    }

    protected virtual void OnNinguRelease(GameObject hitobj, DragDropNingu item)
    {
        
    }
}
