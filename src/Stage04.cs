/*
 * Drives a stage from setup and an opening dialogue to a clear sequence, wiring scene callbacks to
 * Session flags, items and animations. Ningu drags are judged in OnNinguMove, which only sets
 * IsUse, and applied in OnNinguRelease when IsUse is set. Scripted steps mostly lock input with
 * EventLock, play an animation, and unlock once an animation-finish callback such as
 * ArrowAnimaFinish or DoorAnimaFinish starts a coroutine. Placed go stones are tracked on a stack,
 * and a full matching set opens the board. The key unlocks the door, and the door's open animation
 * leads to IClear.
 */
using EscapeSystem;
using StageExtension;
using UI;
using Extentions;
using Malee;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Stage04 : BaseGameManager
{
	[SerializeField]
    private Item item;
    [SerializeField]
    private BgObjEvent mokuton;
    [SerializeField]
    private Animator mouse_anima;
    [SerializeField]
    private Animator leftvase_anima;//矢入れ
    [SerializeField]
    private Transform leftvase_arrow;//矢入れの矢
    [SerializeField]
    [Reorderable]
    private BgObjEventList stones; //障子の手前の碁石達
    /// <summary>
    /// Stones taken from the inventory as they are placed, newest on top. Taking one back always
    /// returns the most recent, whichever spot was tapped.
    /// </summary>
    private Stack<ItemInfo> setstones = new Stack<ItemInfo>();
    /// <summary>
    /// Spot indexes into stones, not stone numbers, that must be the rendered ones for the board to
    /// open.
    /// </summary>
    private List<int> gostone_answer = new List<int>() { 11, 12, 13 };
    [SerializeField]
    private Animator door;
    [SerializeField]
    private BgObjEvent door_lock;
    [SerializeField]
    private BgObjEvent mouse;
    [SerializeField]
    private BgObjEvent goboard_hole;
    /// <summary>
    /// Local position the vase arrow is reset to after move_up, assigned in IInit.
    /// </summary>
    private Vector3 init_vasearrow;

    private StageBehavior stagebehavior;

    #region 初期化
    protected override IEnumerator IInit()
    {
		yield return base.IInit();

        BgMove("2Fの廊下", "2Fの廊下");

        GetToolBar.SetLocation();
        // Later handlers call stagebehavior directly, so this lookup and Init must run before any
        // input is handled.
        stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();//忍者クローンの為
        stagebehavior.Init(this);

		//フェード必要ならコールバック設定
		if (fadetime > 0 && clearanima)
        {
			// With a fade, its end runs GetClear.EventStart; IClear applies the same test to
			// choose FadeStart or EventStart.
			GetClear.FadeInit(fadetime, GetClear.EventStart);
		}
		// IClean runs the dust clean-up, waits a frame, then calls the callback it is given if it
		// is not null.
		GetClear.OnShow += IClean;

        OnBgShowEvent += (string bgtag) => { OnBgShow(bgtag); };
        OnBgCloseEvent += (string bgtag) => { OnBgClose(bgtag); };

        #region 忍具初期化
        Ningu.GetItems(new[] { 0, 1, 5, 6 });
        #endregion

        init_vasearrow = new Vector3(0.02f, -0.29f, 0f);
    }

    protected override IEnumerator IFadeEnd()
    {
		//フェードアウト後処理
		EventLock(ToolBarType.All, true);

		yield return base.IFadeEnd();
		yield return CoroutineCommon.Wait(2);

		yield return TextWindowEventShow(st_leveltag, "ステージ開始時");//セリフ表示入れる
		yield return null;
		EventLock(ToolBarType.All, false);
    }

    private IEnumerator IClean(Action action)
    {
        yield return IDustClean();
        yield return null;
        if(action != null) action();
    }
    #endregion

    #region ステージフロー
    IEnumerator IClear()
    {
        yield return CoroutineCommon.Wait(.5f);
        AllBgUpClose();
        GetUpScreen.AllClose(false);

        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("クリア");

        // The lock is applied again after the dialogue, so input stays off through the banner
        // hide, the music stop and the clear event.
        EventLock(ToolBarType.All, true);

        if(AdManager.Instance != null) AdManager.Instance.BannerHide();
		stagebehavior.BGMStop();

		yield return null;
		if (fadetime > 0 && clearanima)
        {
			GetClear.FadeStart();
		}
		else
		{
			GetClear.EventStart();
		}
    }

    #endregion

    #region イベント
    private void OnBgShow(string bgtag)//Bgを開いたら
    {

    }
    private void OnBgClose(string bgtag)
    {
        if (bgtag == "2F廊下の壁")
        {
            if (mokuton.IsRender)
                mokuton.IsRender = false;//消える対策
        }
    }
    private void SetItemUpSerif()
    {
    }
    protected override void MoveButtonSwitch()
    {
        stagebehavior.ArrowButtonCheck();
    }

    #region イベント
    protected override void OnNinguPress(DragDropNingu item)
    {
        base.OnNinguPress(item);
    }
    protected override void OnNinguMove(GameObject hitobj, DragDropNingu item)
    {
        base.OnNinguMove(hitobj, item);

        // ScrollMove runs for every drag before the stage checks; the IsUse set below decides
        // whether OnNinguRelease acts.
        stagebehavior.ScrollMove(hitobj, item);

        if (item.IsIndexCheck(UINingu.Index.木遁))
        {
            // 木遁 counts only on the lower scroll, once the wall is open and the bow and arrow
            // are gone.
            item.IsUse = hitobj.name == "up_2_scroll_02" && stagebehavior.IsMokutonOpen && !this.item.bow_aroow.IsActive;
        }
        else if (item.IsIndexCheck(UINingu.Index.口寄せ))
        {
            // 口寄せ counts only over the mouse object.
            item.IsUse = hitobj.name == "up_1_mouse_2";
        }
    }
    protected override void OnNinguRelease(GameObject hitobj, DragDropNingu item)
    {
        base.OnNinguRelease(hitobj, item);

        stagebehavior.ScrollRelease(hitobj, item);
        if (item.IsUse)
        {
            if (item.IsIndexCheck(UINingu.Index.木遁))
            {
                if (hitobj.name == "up_2_scroll_02")
                {
                    if (!this.item.bow_aroow.IsActive)
                    {
                        mokuton.IsRender = true;
                    }
                    else
                    {
                        // If the bow and arrow are still there on release, only a line plays and
                        // mokuton stays hidden.
                        TextWindowShow_Stage("弓矢が邪魔");
                    }
                }
            }
            else if (item.IsIndexCheck(UINingu.Index.口寄せ))
            {
                if (hitobj.name == "up_1_mouse_2")
                {
                    // The mouse is deactivated and input stays locked through IUseMouse;
                    // IMouseAnimaFinish, started from MouseAnimaFinish, is what releases it.
                    mouse.IsActive = false;
                    hitobj.tag = "Untagged";
                    EventLock(true, true);
                    StartCoroutine(IUseMouse());
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// 鼠
    /// </summary>
    public void OnMouse()
    {
        // The mouse's line switches once st4_tall is set by OnFlagSyoujiTalk.
        var tag = !Session.GetBool("st4_tall") ? "話を聞く前鼠" : "話を聞いた後鼠";

        TextWindowShow_Stage(tag);
    }

    public void OnFlagSyoujiTalk()
    {
        if (!Session.GetBool("st4_tall"))
        {
            Session.SetBool("st4_tall", true);
        }
    }

    private IEnumerator IUseMokuton()
    {
        yield return CoroutineCommon.Wait(.5f);
        mokuton.IsRender = true;
        yield return null;
        EventLock(false, true);
    }

    private IEnumerator IUseMouse()
    {
        mouse_anima.gameObject.SetActive(true);
        yield return CoroutineCommon.Wait(.5f);
        AllBgUpClose();
        mouse_anima.Play("move");
    }

    public void MouseAnimaFinish()
    {
        StartCoroutine(IMouseAnimaFinish());
    }

    private IEnumerator IMouseAnimaFinish()
    {
        yield return CoroutineCommon.Wait(.5f);
        yield return TextWindowEventShow_Stage("アニメーション後鼠");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// 弓矢
    /// </summary>
    public void OnGetBowArrow()
    {
        // Taking the bow and arrow activates mokuton and deactivates bow_aroow, which OnNinguMove
        // requires before 木遁 works on the scroll.
        mokuton.IsActive = true;
        item.bow_aroow.IsActive = false;
        GetItem.ItemGet("item_4_arrow2", "弓矢", true);
        GetUpScreen.Show("弓矢");
    }

    /// <summary>
    /// 矢
    /// </summary>
    public void OnGetArrow()
    {
        item.bow_aroow.IsActive = false;
        GetItem.ItemGet("item_4_arrow", "矢", true);
        GetUpScreen.Show("矢");
    }

    /// <summary>
    /// 矢を消費して矢入れへ
    /// </summary>
    public void OnUseArrow()
    {
        //碁石取ったか、矢入れにもう矢入れた後なら動作しない
        if (Session.GetBool("st4_arrowstone_get") || Session.GetBool("st4_arrow_moveup"))
        {
            return;
        }

		// Holding an arrow consumes it and plays move_down, after which ArrowAnimaFinish activates
		// arrowstone. Without an arrow, and while the animator is enabled, a tap plays move_up
		// only once arrowstone is active.
		if (Session.GetBool("矢"))
        {
            //矢消費
            GetItem.ItemUsed("矢");
            GetUpScreen.RemoveUpObj("矢");
            EventLock(true, true);
            leftvase_anima.Play("move_down");
        }
        else if(leftvase_anima.enabled)
        {
            if (!item.arrowstone.IsActive)
            {
                TextWindowShow_Common("左壺取れない");
            }
            else
            {
                // The flag is set before the animation, so any tap during or after it returns at
                // the guard above.
                Session.SetBool("st4_arrow_moveup", true);
                EventLock(true, true);
                leftvase_anima.Play("move_up");
            }
        }
    }

    /// <summary>
    /// Receives the finished clip's tag; tags other than move_down and move_up do nothing.
    /// </summary>
    public void ArrowAnimaFinish(string finishtag)
    {
        if (finishtag == "move_down")
        {
            StartCoroutine(IArrowMoveDownFinish());
        }
        else if (finishtag == "move_up")
        {
            StartCoroutine(IArrowMoveUpFinish());
        }
    }

    private IEnumerator IArrowMoveDownFinish()
    {
        item.arrowstone.IsActive = true;
        yield return CoroutineCommon.Wait(.5f);

        //セリフ「矢を差し込んだ」
        yield return TextWindowEventShow_Stage("矢入れに矢");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }
    private IEnumerator IArrowMoveUpFinish()
    {
        // Once the animator is disabled, the no-arrow branch of OnUseArrow no longer runs.
        leftvase_anima.enabled = false;
        yield return CoroutineCommon.Wait(.5f);
        leftvase_arrow.localPosition = init_vasearrow; //ここからMoveDownで使う。これで上書きのバグをさける。
        leftvase_arrow.SetActive(false);
        // Stone 1 is granted here directly; OnGetStone(0) also sets st4_arrowstone_get, which
        // stops OnUseArrow for good.
        OnGetStone(0);
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// 碁石ゲット
    /// </summary>
    public void OnGetStone(int index)
    {
        if (index == 0) GetItem.ItemUsed("矢");
        // The stone number is index + 1, so 0 gives 碁石1 and 2 gives 碁石3.
        var text = "碁石" + (index + 1);
        GetItem.ItemGet("item_4_go", text, true);
        GetUpScreen.Show(text);

        // Index 0 shows the vase arrow again and removes the arrow item, 1 hides the background
        // stone, and 2 hides the mouse animation object.
        if (index == 0)
        {
            leftvase_arrow.SetActive(true);
            Session.SetBool("st4_arrowstone_get", true);

            //矢も消去
            GetItem.ItemUsed("矢");
            GetUpScreen.RemoveUpObj("矢");
        }
        else if (index == 1)
        {
            item.bg_stone.IsActive = false;
        }
        else if (index == 2)
        {
            mouse_anima.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 碁石セット
    /// </summary>
    public void OnSetStone(int index)
    {
        // An empty spot takes a held stone; a filled one gives back the most recently placed stone
        // and empties this spot.
        if (!stones[index].IsRender)
        {
            string stonetext = string.Empty;
            // The lowest-numbered stone held is placed first; if none is held, stonetext stays
            // empty and nothing happens.
            if (Session.GetBool("碁石1"))
            {
                stonetext = "碁石1";
            }
            else if (Session.GetBool("碁石2"))
            {
                stonetext = "碁石2";
            }
            else if (Session.GetBool("碁石3"))
            {
                stonetext = "碁石3";
            }

            if(!string.IsNullOrEmpty(stonetext))
            {
                setstones.Push(new ItemInfo("item_4_go", stonetext));
                stones[index].IsRender = true;
                GetItem.ItemUsed(stonetext);
                GetUpScreen.RemoveUpObj(stonetext);

                // The answer is checked only when the placed count equals the answer's three
                // entries. A wrong set stays placed until stones are taken back one at a time.
                if (setstones.Count == gostone_answer.Count)
                {
                    if (StoneCheck())
                    {
                        EventLock(true, true);
                        StartCoroutine(IGoBoardOpen());
                    }
                }
            }
        }
        else
        {
            if(setstones.Count > 0)
            {
                GetItem.ItemGet(setstones.Pop(), true);
                if(setstones.Count == 0) setstones.Clear();
                stones[index].IsRender = false;
            }
        }
    }

    private bool StoneCheck()
    {
        //とりあえず順番は考えない。ただ、数字が合っているかの確認だけ。
        bool result = false;
        var ownerstones = new List<int>();
        // Only which spots are filled matters, not which stone sits where. Indexes are gathered in
        // ascending order and capped at the answer's length; for example, spots 11, 12 and 13
        // filled give [11, 12, 13].
        for (var i = 0; i < stones.Count; i++)
        {
            if (stones[i].IsRender)
                ownerstones.Add(i);
            if (ownerstones.Count == gostone_answer.Count)
                break;
        }

        return MyExtention.ListEqual(ownerstones, gostone_answer);
    }

    private IEnumerator IGoBoardOpen()
    {
        // Turning off every spot's collider keeps the solved stones from being tapped back.
        for (var i = 0; i < stones.Count; i++)
            stones[i].IsColl = false;
        yield return CoroutineCommon.Wait(.5f);
        goboard_hole.IsActive = true;
        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// 鍵
    /// </summary>
    public void OnGetKey()
    {
        item.key.IsActive = false;
        GetItem.ItemGet("item_4_key", "鍵", true);
        GetUpScreen.Show("鍵");
    }

    //鍵を使ったらドアロック外す
    public void OnUseKey()
    {
		if(!Session.GetBool("鍵")) return;
		GetItem.ItemUsed("鍵");
		GetUpScreen.RemoveUpObj("鍵");
        EventLock(true, true);
        StartCoroutine(IDoorLockAnimaStart()); //扉に使う
    }

    //ドアロック外のアニメーション開始
    private IEnumerator IDoorLockAnimaStart()
    {
        AudioObject audio = AudioController.Play("lock_open");
        // Waits for the clip's length, or half a second when Play returns null.
        yield return CoroutineCommon.Wait(audio != null ? audio.clipLength : 0.5f);

		//ドア開けるのセリフ会話
		yield return stagebehavior.IInputSerif();
		EventLock(true, true);

        // door_lock is deactivated only after this clip finishes and DoorAnimaFinish receives
        // lockopen; input stays locked until then.
        door.Play("lockopen");
    }

    private IEnumerator IDoorLockAnimaFinish()
    {
        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// 扉
    /// </summary>
    public void OnDoor()
    {
        // door_lock stays active until the lockopen animation finishes, so taps before using the
        // key only show a line.
        if (door_lock.IsActive)
        {
            TextWindowShow_Common("開かない"); //ロックが邪魔
        }
        else
        {
            AudioController.Play("door");
            EventLock(true, true);
            door.Play("open");
        }
    }

    public void DoorAnimaFinish(string finishtag)
    {
        if (finishtag == "lockopen")
        {
            door_lock.IsActive = false;
            StartCoroutine(IDoorLockAnimaFinish());
        }
        else if (finishtag == "open")
        {
            // The end of the open animation starts the clear sequence.
            StartCoroutine(IClear());
        }
    }
    #endregion
    /// <summary>
    /// Scene objects grouped for the inspector; bow_aroow and arrowstone gate the 木遁 and vase
    /// steps.
    /// </summary>
    [Serializable]
    public class Item
    {
        public BgObjEvent bow_aroow;
        public BgObjEvent key;
        public UpObjEvent arrowstone;
        public BgObjEvent bg_stone;
    }
}
