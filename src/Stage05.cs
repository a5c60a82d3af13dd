/*
 * Drives a stage from setup and an opening dialogue to a clear sequence, tracking progress in
 * Session flags and holding input with EventLock during scripted steps. Ningu drags are judged on
 * move and applied on release: a blade cuts the hung scroll, 火遁 lights the fires and starts the
 * light animation, and 口寄せ on the bird sets a flag. That flag starts the shoji scene the next time
 * a background move ends in the corridor. The box is placed, then its SpriteLock must report
 * boxlock_answer to open the second box holding the key. The key unlocks the door, and
 * DoorOpenFinish routes the animation ends to unlock and then clear.
 */
using UI;
using Extentions;
using StageExtension;
using EscapeSystem;
using Malee;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Stage05 : BaseGameManager
{
    [SerializeField]
    private Item item;
    /// <summary>
    /// 刃物で切られる掛け軸
    /// </summary>
    [SerializeField]
    [Reorderable]
    private BgObjEventList bg05_scrolls;
    /// <summary>
    /// 箱関連
    /// </summary>
    [SerializeField]
    [Reorderable]
    private BgObjEventList boxs;

    [SerializeField]
    private SpriteLock box_lock;
    [SerializeField]
    [Reorderable]
    private BgObjEventList fires;
    [SerializeField]
    private Animator light_anima;
    [SerializeField]
    private BgObjEvent light_coll;
    [SerializeField]
    private Animator syouji_anima;

    [SerializeField]
    private BgObjEvent door_lock;
    [SerializeField]
    private Animator door_anima;

    /// <summary>
    /// Values the box lock must report through OnCheck; a match in BoxLockCheck opens the second
    /// box.
    /// </summary>
    private List<int> boxlock_answer = new List<int>() { 0, 3, 4 }; //箱二つ目開く用

    private StageBehavior stagebehavior;

    #region 初期化
    protected override IEnumerator IInit()
    {
        yield return base.IInit();

        BgMove("大広間", "大広間");

        GetToolBar.SetLocation();
        stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();  //忍者クローンの為
        stagebehavior.Init(this);

        //フェード必要ならコールバック設定
        if (fadetime > 0 && clearanima )
        {
			// With a fade, its end runs GetClear.EventStart; IClear applies the same test to
			// choose FadeStart or EventStart.
			GetClear.FadeInit(fadetime, GetClear.EventStart);
		}
        GetClear.OnShow += IClean;

		OnBgShowEvent += (string bgtag) => { OnBgShow(bgtag); };
		OnBgCloseEvent += (string bgtag) => { OnBgClose(bgtag); };

        #region 忍具初期化
		Ningu.GetItems(new[] { 0, 1, 5, 6 });

        #endregion

        // BoxLockCheck runs each time the lock reports its values, and OnBgMoveFinish after each
        // background move that stagebehavior finishes.
        box_lock.OnCheck += BoxLockCheck;
        stagebehavior.OnBgMoveFinish += OnBgMoveFinish;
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
        if (action != null) action();
    }

    #endregion

    #region ステージ

    /// <summary>
    /// ステージクリア
    /// </summary>
    /// <returns></returns>
    IEnumerator IClear()
    {
        yield return CoroutineCommon.Wait(.5f);
        AllBgUpClose();
        GetUpScreen.AllClose(false);
        // Input stays locked from here through the clear dialogue, and is locked again after it
        // for the banner hide, the music stop and the fade or event.
        EventLock(ToolBarType.All, true);

        yield return TextWindowEventShow_Stage("クリア");

        EventLock(ToolBarType.All, true);
        if (AdManager.Instance != null) AdManager.Instance.BannerHide();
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
        
    }

    private void SetItemUpSerif()
    {
    }
    protected override void MoveButtonSwitch()
    {
        stagebehavior.ArrowButtonCheck();
    }
    /// <summary>
    /// スクロールかスライドまで来たら
    /// </summary>
    /// <param name="bgtag"></param>
    private void OnBgMoveFinish(string bgtag)
    {
        // The tag is matched by substring. The shoji scene plays only once, after 口寄せ has been
        // used, because st5_syouji_ok is set before it starts.
        if (bgtag.Contains("1Fの廊下"))
        {
            if (Session.GetBool("st5_kutiyose_use") && !Session.GetBool("st5_syouji_ok"))
            {
                Session.SetBool("st5_syouji_ok", true);
                EventLock(true, true);
                StartCoroutine(ISyoujiEvent());
            }
        }
    }

    #region ninguイベント
    protected override void OnNinguPress(DragDropNingu item)
	{
		base.OnNinguPress(item);
	}
	protected override void OnNinguMove(GameObject hitobj , DragDropNingu item)
    {
        base.OnNinguMove(hitobj, item);

		// ScrollMove runs for every drag before the stage checks below set IsUse.
		stagebehavior.ScrollMove(hitobj, item);

        if (item.IsIndexCheck(UINingu.Index.手裏剣) || item.IsIndexCheck(UINingu.Index.忍者刀))
        {
            // Either blade counts only on the hanging scroll, and only once bg05_scrolls[0] is
            // rendered, which IUseBg06_Scroll does when the scroll is hung.
            item.IsUse = hitobj.name == "up_5_hanging_scroll_01" && bg05_scrolls[0].IsRender;
        }
        else if (item.IsIndexCheck(UINingu.Index.火遁))
        {
            item.IsUse = hitobj.name == "up_5_fire";
        }
        else if (item.IsIndexCheck(UINingu.Index.口寄せ))
        {
            if (Session.GetBool("st5_scroll") || stagebehavior.IsKatonFind)   //巻物を取ったか、巻物が見つかっていれば
            {
                // Before either condition holds, this branch leaves IsUse as the base call set it.
                item.IsUse = hitobj.name == "bg06_bird";
            }
        }
    }
	protected override void OnNinguRelease(GameObject hitobj , DragDropNingu item)
    {
        base.OnNinguRelease(hitobj, item);
        stagebehavior.ScrollRelease(hitobj, item);

        //5忍刀・手裏剣の使用
        if (item.IsIndexCheck(UINingu.Index.手裏剣) || item.IsIndexCheck(UINingu.Index.忍者刀))
        {
            if (hitobj.name == "up_5_hanging_scroll_01")
            {
                hitobj.tag = "Untagged";
                EventLock(true, true);
                // UseBlade swaps the intact scroll for the cut one after the slash sound, then
                // unlocks input.
                UseBlade();
            }
        }
        //2火遁の使用
        else if (item.IsIndexCheck(UINingu.Index.火遁))
        {
            if (hitobj.name == "up_5_fire")
            {
                hitobj.tag = "Untagged";
                EventLock(true, true);

                StartCoroutine(IUseKaton());
            }
        }
        //0口寄せの使用
        else if (item.IsIndexCheck(UINingu.Index.口寄せ))
        {
            if (hitobj.name == "bg06_bird")
            {
                hitobj.tag = "Untagged";
                EventLock(true, true);

                UseKutiyose();

            }
        }
    }

    #endregion

    /// <summary>
    /// 障子をタップした時
    /// </summary>
    public void OnSyouji()
    {
        // Once the shoji scene has set st5_syouji_ok, the room view shows empty.
        if (Session.GetBool("st5_syouji_ok"))
        {
            stagebehavior.OnBgUpShow("1F廊下の個室誰もいない");
        }
        else
        {
            stagebehavior.OnBgUpShow("1F廊下の個室アップ");
        }
    }

	public void OnBird()
    {
		// The bird speaks only while bg03_scroll is active and 口寄せ has not been used.
		if (item.bg03_scroll.IsActive && !Session.GetBool("st5_kutiyose_use"))
        {
			// The first line plays until the scroll is taken or found; then the later line plays.
			var tag = (!Session.GetBool("st5_scroll") && !stagebehavior.IsKatonFind) ? "鳥" : "鳥巻物見つけた後";
			TextWindowShow_Stage(tag);
		}
    }

    private void UseKutiyose()
    {
        if (GetTextWindow.IsActive)
        {
            GetTextWindow.OnClose_NoSound();
        }
        // st5_kutiyose_use arms the shoji scene in OnBgMoveFinish and silences OnBird from now on.
        Session.SetBool("st5_kutiyose_use", true);
        EventLock(true, true);
        StartCoroutine(IUseKutiyose());
    }

    private IEnumerator IUseKutiyose()
    {
        yield return CoroutineCommon.Wait(.5f);
       
        var audio = AudioController.Play("ningu");
        yield return CoroutineCommon.Wait(audio.clipLength);
        AllBgUpClose();
        EventLock(true, true);

        yield return TextWindowEventShow_Stage("鳥に巻物");
        EventLock(true, true);

        yield return null;
        EventLock(false, true);
    }

    private IEnumerator ISyoujiEvent()
    {
        yield return CoroutineCommon.Wait(.5f);
        stagebehavior.OnBgUpShow("1F廊下の個室アップ");
        EventLock(true, true);

        yield return CoroutineCommon.Wait(.5f);
        yield return TextWindowEventShow_Stage("障子の所");
        EventLock(true, true);

        // Input stays locked until SyoujiAnimaFinish starts ISyoujiAnimaFinish, which closes the
        // view, plays the closing line and unlocks.
        syouji_anima.Play("move");
    }

    public void SyoujiAnimaFinish()
    {
        StartCoroutine(ISyoujiAnimaFinish());
    }

    private IEnumerator ISyoujiAnimaFinish()
    {
        yield return CoroutineCommon.Wait(.5f);
        AllBgUpClose();
        EventLock(true, true);

        yield return TextWindowEventShow_Stage("出払った後");
        EventLock(true, true);

        yield return null;
        EventLock(false, true);
    }

    public void OnGetKaton()
    {
        EventLock(true, true);
        // Deactivating bg03_scroll also stops OnBird's lines; IGetNingu grants 火遁 with the 巻物ゲット
        // line.
        item.bg03_scroll.IsActive = false;
        StartCoroutine(Ningu.IGetNingu(UINingu.Index.火遁, "巻物ゲット"));
    }

    private IEnumerator IUseKaton()
    {
        AudioController.Play("match");

        // Every fire is shown and its collider turned off, so lit fires can't be tapped again.
        for (var i = 0; i < fires.Count; i++)
        {
            fires[i].IsRender = true;
            fires[i].IsColl = false;
        }

        yield return CoroutineCommon.Wait(.5f);
        AllBgUpClose();
        EventLock(true, true);

        yield return TextWindowEventShow_Stage("掛け軸の紐を切る");
        EventLock(true, true);

        // When this ends, LightAnimaFinish deactivates light_coll and starts the coroutine that
        // unlocks input.
        light_anima.Play("on");
    }

    public void LightAnimaFinish()
    {
        light_coll.IsActive = false;
        StartCoroutine(ILightAnimaFinish());
    }

    private IEnumerator ILightAnimaFinish()
    {
        yield return null;
        EventLock(false, true);
        light_anima.enabled = false;
    }


    /// <summary>
    /// 箱ゲット
    /// </summary>
    public void OnGetBox()
    {
        item.box.IsActive = false;
        GetItem.ItemGet("item_5_box", "箱", true);
        GetUpScreen.Show("箱");
    }

    /// <summary>
    /// 掛け軸ゲット
    /// </summary>
    public void OnGetBg06_Scroll()
    {
        item.bg06_scroll.IsActive = false;
        GetItem.ItemGet("item_5_hanging_scroll", "掛け軸", true);
        GetUpScreen.Show("掛け軸");
    }

    public void OnUseBg06_Scroll()
    {
        // With the hanging scroll held, it is hung. Without it, the hint plays only if the scroll
        // is already hung.
        if (Session.GetBool("掛け軸"))
        {
            EventLock(true, true);
            StartCoroutine(IUseBg06_Scroll());
        }
        else
        {
            if (bg05_scrolls[0].IsRender)
            {
                TextWindowShow_Stage("紐を切ろう");
            }
        }
    }

    //掛け軸の使用
    private IEnumerator IUseBg06_Scroll()
    {
        GetItem.ItemUsed("掛け軸");
        GetUpScreen.RemoveUpObj("掛け軸");
        // Rendering bg05_scrolls[0] is what lets a blade count on it in OnNinguMove.
        bg05_scrolls[0].IsRender = true;

        yield return CoroutineCommon.Wait(.5f);

        yield return TextWindowEventShow_Stage("紐を切ろう");
        EventLock(true, true);

        yield return null;
        EventLock(false, true);
    }

    private void UseBlade()
    {
        StartCoroutine(IUseBlade());
    }

    //刀を使ったら掛け軸の縄がカットされる
    private IEnumerator IUseBlade()
    {
        var audio = AudioController.Play("slash");
        yield return CoroutineCommon.Wait(audio.clipLength);

        // The intact scroll is replaced by bg05_scrolls[1], its cut state.
        bg05_scrolls[0].IsActive = false;
        bg05_scrolls[1].IsActive = true;

        yield return null;
        EventLock(false, true);
    }

	/// <summary>
	/// Each tap on the box advances one stage. First it places a held box by activating boxs[0].
	/// Next it shows the lock view until boxs[1] is active. After that it takes the key while it is
	/// still there.
	/// </summary>
	public void OnBox()
	{
		if (!boxs[0].IsActive)
		{
			if (Session.GetBool("箱"))
			{
				GetItem.ItemUsed("箱");
				GetUpScreen.RemoveUpObj("箱");

				boxs[0].IsActive = true;
			}
		}
        else if(!boxs[1].IsActive)
        {
            stagebehavior.OnBgUpShow("箱ロック");
		}
		else if(item.key.IsActive)
		{
			OnGetKey();
		}
    }

    private void BoxLockCheck(List<int> values)
    {
        // Both lists are compared by MyExtention.ListEqual. On a match, IsAnswer marks the lock
        // solved before the box opens.
        if (MyExtention.ListEqual(values, boxlock_answer))
        {
            box_lock.IsAnswer = true;
            EventLock(true, true);
            StartCoroutine(IBoxOpen());
        }
    }

    private IEnumerator IBoxOpen()
    {
        yield return CoroutineCommon.Wait(.5f);
        boxs[1].IsActive = true;
        var audio = AudioController.Play("lock_open");
        // Waits for the clip's length, or half a second when Play returns null.
        yield return CoroutineCommon.Wait((audio != null) ? audio.clipLength : .5f);

		yield return stagebehavior.IInputSerif();
		EventLock(true, true);
        // The lock view closes only after the dialogue from IInputSerif is done.
        OnBgUpClose();
        EventLock(true, true);

        yield return null;
        EventLock(false, true);
    }

    //鍵
    public void OnGetKey()
    {
		item.key.IsActive = false;

		GetItem.ItemGet("item_5_key", "鍵", true);
		GetUpScreen.Show("鍵");
    }

    public void OnUseKey()
    {
		if (!Session.GetBool("鍵")) return;
		
        GetItem.ItemUsed("鍵");
		GetUpScreen.RemoveUpObj("鍵");
        EventLock(true, true);
        StartCoroutine(IUseKey());
    }

    private IEnumerator IUseKey()
    {
        yield return CoroutineCommon.Wait(.5f);
        var audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait((audio != null) ? audio.clipLength : .5f);

		yield return stagebehavior.IInputSerif();
		EventLock(true, true);
        // When this clip ends, DoorOpenFinish receives lockopen, and ILockOpenFinish clears
        // door_lock and unlocks input.
        door_anima.Play("lockopen");
    }

    public void OnDoor()
    {
		// door_lock stays active until ILockOpenFinish clears it, so taps before the key is used
		// only show a line.
		if(! door_lock.IsActive)
		{
			EventLock(true, true);
			AudioController.Play("door");
			door_anima.Play("open");
		}
		else 
		{
			TextWindowShow_Common("開かない");
		}
	}

    private IEnumerator ILockOpenFinish()
    {
        door_lock.IsActive = false;
        yield return CoroutineCommon.Wait(.5f);

		yield return stagebehavior.IInputSerif();
		EventLock(true, true);

        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// Routes the door animation ends: lockopen clears the lock and unlocks input, open starts
    /// IClear after one frame, and other tags do nothing.
    /// </summary>
    public void DoorOpenFinish(string finishtag)
    {
        if (finishtag == "lockopen")
        {
            StartCoroutine(ILockOpenFinish());
        }
        else if(finishtag == "open")
        {
            StartCoroutine(IDoorOpenFinish());
        }
    }

    private IEnumerator IDoorOpenFinish()
    {
        yield return null;
        StartCoroutine(IClear());
    }

    #endregion

    /// <summary>
    /// Scene objects grouped for the inspector; bg03_scroll also gates OnBird, and key gates the
    /// last step of OnBox.
    /// </summary>
    [Serializable]
    public class Item
    {
        public BgObjEvent bg03_scroll;
        public BgObjEvent bg06_scroll;
        public BgObjEvent key;
        public BgObjEvent box;
    }
}
