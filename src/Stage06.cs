/*
 * Runs one stage's puzzle chain. IInit sets up the background, toolbar, clear screen and lock
 * callback, and IFadeEnd plays the opening line while the whole toolbar is locked. When a ningu is
 * dragged over a target, OnNinguMove sets IsUse. Releasing it in OnNinguRelease untags the target
 * and starts the matching effect, and animation-end callbacks such as LeafAnimaFinish carry each
 * sequence on. Progress lives in Session flags that later handlers read: UseBlade returns unless
 * "st6_map_get" is set, and that flag is set only in IBoxOpen. OnStairs starts IClear. Most
 * sequences lock input with EventLock(true, true) first and release it with EventLock(false, true)
 * one frame after their last step.
 */
using UnityEngine;
using UnityEngine.UI;
using StageExtension;
using System.Collections;
using EscapeSystem;
using Malee;

public class Stage06 : BaseGameManager {

	#region SerializeField.

	/// <summary>
	/// The scroll is deactivated once 風遁 is taken. Every memos entry gains a collider in
	/// MemoAnimaFinish, and all of them are deactivated together in OnGetMemo.
	/// </summary>
	[System.Serializable]
	public class Item
	{
		public BgObjEvent scroll;

		[Reorderable]
		public BgObjEventList memos;
	}

	[SerializeField]
	private Item item;

	// 枯葉に使用する火遁
	[SerializeField]
	private Animator fire_anima;

	[SerializeField]
	private ParticleSystem fire_particle;
	
	[SerializeField]
	private BgObjEvent bg_leaf;

	// 灰になるメモ書き.
	[SerializeField]
	private Animator memo_anima;
	[SerializeField]
	private UpObjEvent memo_ash;
	[SerializeField, Reorderable]
	private UpObjEventList memos;
	[SerializeField]
	private Animator memo_ash_anima;
	
	[SerializeField]
	private Text3DLock box_lock;

	[SerializeField, Reorderable]
	private BgObjEventList boxs;

	[SerializeField]
	private BgObjEvent bladeflaw;

	[SerializeField, Reorderable]
	private BgObjEventList stairs;

	[SerializeField]
	private ParticleSystem leaf;

	[SerializeField]
	private Animator leaf_anima;

	#endregion.

	private StageBehavior stagebehavior;

	/// <summary>
	/// Compared by exact string equality in BoxLockCheck; any other entered value is ignored and
	/// the box stays shut.
	/// </summary>
	private string boxlock_answer = "ひなた";

	protected override IEnumerator IInit()
	{
		// ToolBarの初期化を待ちます.
		yield return base.IInit();

		// 背景移動.
		BgMove("倉庫", "倉庫");

		GetToolBar.SetLocation();

		// Must be assigned here before any handler runs, since MoveButtonSwitch, both ningu
		// handlers, the close-up views, IBoxOpen and IClear all call through it.
		stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();
		stagebehavior.Init(this);

		// With a positive fadetime and clearanima, the clear screen is primed to call EventStart
		// after its fade. IClear then uses FadeStart in that case and calls EventStart directly
		// otherwise.
		if(fadetime > 0 && clearanima)
		{
			GetClear.FadeInit(fadetime, GetClear.EventStart);
		}
		GetClear.OnShow += IClean;

		OnBgShowEvent += (bgtag) => {
			OnBgShow(bgtag);
		};

		OnBgCloseEvent += (bgtag) => {
			OnBgClose(bgtag);
		};

		// 巻物/手裏剣/ 灰 / メモ1 / 忍者刀 
		Ningu.GetItems(new int[]{0, 1, 5, 6, 2});

		// Every value entered into box_lock is passed to BoxLockCheck.
		box_lock.OnCheck += BoxLockCheck;
	}

	protected override IEnumerator IFadeEnd()
	{
		EventLock(UI.ToolBarType.All, true);
		
		yield return base.IFadeEnd();

		yield return CoroutineCommon.Wait(2f);

		// 開始時のセリフ.
		yield return TextWindowEventShow(st_leveltag, "ステージ開始時");

		yield return null;
		
		EventLock(UI.ToolBarType.All, false);
	}

	/// <summary>
	/// Waits for IDustClean and one more frame before invoking the callback; a null action is
	/// skipped.
	/// </summary>
	IEnumerator IClean(System.Action action)
	{
		yield return IDustClean();

		yield return null;

		// ポヨヨンからの後処理（必要な場合）.
		if(action != null) action();
	}

	/// <summary>
	/// Closes every upper view, locks the whole toolbar and plays the clear line. It then hides the
	/// banner only if an AdManager exists, stops the BGM and hands off to the clear screen one
	/// frame later.
	/// </summary>
	IEnumerator IClear()
	{
		// カードゲットの前に、シーン所定の後処理.
		yield return CoroutineCommon.Wait(0.5f);
		
		AllBgUpClose();
		GetUpScreen.AllClose(false);

		EventLock(UI.ToolBarType.All, true);

		yield return TextWindowEventShow_Stage("クリア");

		// Locked again after the text window returns, so input stays blocked through the hand-off.
		EventLock(UI.ToolBarType.All, true);

		if(AdManager.Instance != null)
		{
			AdManager.Instance.BannerHide();
		}
		
		stagebehavior.BGMStop();
		
		yield return null;

		// 2回目は飛ばす.
		if(fadetime > 0 && clearanima)
		{
			GetClear.FadeStart();
		}
		else
		{
			GetClear.EventStart();
		}
	}

	void OnBgShow(string bgtag)
	{
		
	}

	void OnBgClose(string bgtag)
	{
		
	}

	void SetItemUpSerif()
	{
		
	}

	protected override void MoveButtonSwitch()
	{
		stagebehavior.ArrowButtonCheck();
	}
	
	protected override void OnNinguPress(DragDropNingu item)
	{
		base.OnNinguPress(item);
	}

	/// <summary>
	/// IsUse is decided by the target's GameObject name. 風遁 works on "window" or "ceiling", 火遁 on
	/// "leaf", and 忍者刀 on "bladeflaw" only after st6_map_get is set. Other ningu keep whatever the
	/// base call and ScrollMove left.
	/// </summary>
	protected override void OnNinguMove(GameObject hitobj, DragDropNingu item)
	{
		base.OnNinguMove(hitobj, item);

		
		stagebehavior.ScrollMove(hitobj, item);

		if(item.IsIndexCheck(UINingu.Index.風遁))
		{
			item.IsUse = hitobj.name == "window" || hitobj.name == "ceiling";
		}
		else if(item.IsIndexCheck(UINingu.Index.火遁))
		{
			item.IsUse = hitobj.name == "leaf";
		}
		else if(item.IsIndexCheck(UINingu.Index.忍者刀))
		{
			item.IsUse = hitobj.name == "bladeflaw" && Session.GetBool("st6_map_get");
		}
	}

	protected override void OnNinguRelease(GameObject hitobj, DragDropNingu item)
	{
		base.OnNinguRelease(hitobj, item);
		
		stagebehavior.ScrollRelease(hitobj, item);

		// "window" leads to the leaf sequence and "ceiling" to the memo drop, and each target is
		// untagged once used.
		if(item.IsIndexCheck(UINingu.Index.風遁))
		{
			if(hitobj.name == "window")
			{
				hitobj.tag = "Untagged";
				UseFuton();
			}
			else if(hitobj.name == "ceiling")
			{
				hitobj.tag = "Untagged";
				UseFuton_Memo();
			}
		}
		else if(item.IsIndexCheck(UINingu.Index.火遁) && hitobj.name == "leaf")
		{
			hitobj.tag = "Untagged";
			UseKaton();
		}
		else if(item.IsIndexCheck(UINingu.Index.忍者刀) && hitobj.name == "bladeflaw")
		{
			hitobj.tag = "Untagged";
			UseBlade();
		}
	}


	#region BgObjEvent.

	/// <summary>
	/// Whether 風遁 is held decides which ceiling line is shown.
	/// </summary>
	public void OnCeil()
	{
		// 風遁ゲット済.
		if(Ningu[(int)UINingu.Index.風遁])
		{
			TextWindowShow_Stage("天井");
		}
		else
		{
			TextWindowShow_Common("天幕");
		}
	}

	/// <summary>
	/// Locks input, deactivates the scroll and lets Ningu.IGetNingu grant 風遁 with the "巻物ゲット" line.
	/// </summary>
	public void OnGetFuton()
	{
		EventLock(true, true);

		item.scroll.IsActive = false;

		StartCoroutine(Ningu.IGetNingu(UINingu.Index.風遁, "巻物ゲット"));
	}

	void UseFuton()
	{
		EventLock(true, true);

		StartCoroutine(IUseFuton());
	}

	/// <summary>
	/// Waits the wind clip's length, or 0.5 s when Play returns null, before starting leaf_anima's
	/// "app" state. The sequence resumes when LeafAnimaFinish is called.
	/// </summary>
	IEnumerator IUseFuton()
	{
		EventLock(true, true);

		leaf.Play();

		var audio = AudioController.Play("wind");

		yield return CoroutineCommon.Wait(audio != null ? audio.clipLength : 0.5f);

		leaf_anima.Play("app");

		yield return null;
	}

	public void LeafAnimaFinish()
	{
		StartCoroutine(ILeafAnimaFinish());
	}

	/// <summary>
	/// Makes bg_leaf visible and collidable, then opens the "倉庫の枯葉" close-up after 0.5 s. It
	/// releases input one frame after re-locking.
	/// </summary>
	IEnumerator ILeafAnimaFinish()
	{
		bg_leaf.IsRender = true;
		bg_leaf.IsColl = true;

		yield return CoroutineCommon.Wait(0.5f);

		stagebehavior.OnBgUpShow("倉庫の枯葉");

		EventLock(true, true);
		yield return null;
		EventLock(false, true);
	}

	void UseKaton()
	{
		AudioController.Play("fire");
		// bg_leaf is deactivated as soon as the fire starts; the sequence continues in
		// FireAnimaFinish.
		bg_leaf.IsActive = false;
		EventLock(true, true);
		fire_particle.Play();
		fire_anima.Play("fire");
	}

	public void FireAnimaFinish()
	{
		StartCoroutine(IFireAnimaFinish());
	}

	/// <summary>
	/// Stops the particles, waits 0.5 s, then grants 灰 with the item_6_ash texture, shows it and
	/// plays its line before unlocking.
	/// </summary>
	IEnumerator IFireAnimaFinish()
	{
		fire_particle.Stop();

		yield return CoroutineCommon.Wait(0.5f);

		GetItem.ItemGet("item_6_ash", "灰", true);
		GetUpScreen.Show("灰");

		yield return TextWindowEventShow_Stage("灰ゲット");

		EventLock(true, true);
		yield return null;
		EventLock(false, true);
	}

	void UseFuton_Memo()
	{
		EventLock(true, true);

		StartCoroutine(IUseFuton_Memo());
	}

	/// <summary>
	/// Same wait rule as IUseFuton, then memo_anima plays "down". Input stays locked until
	/// IMemoAnimaFinish releases it one frame after MemoAnimaFinish.
	/// </summary>
	IEnumerator IUseFuton_Memo()
	{
		var audio = AudioController.Play("wind");

		yield return CoroutineCommon.Wait(audio != null ? audio.clipLength : 0.5f);

		memo_anima.Play("down");
	}

	public void MemoAnimaFinish()
	{
		// Enables the collider on every memos entry so OnGetMemo can be reached.
		for(int i = 0; i < item.memos.Count; i++)
		{
			item.memos[i].IsColl = true;
		}

		StartCoroutine(IMemoAnimaFinish());
	}

	IEnumerator IMemoAnimaFinish()
	{
		yield return null;
		EventLock(false, true);
	}

	public void OnGetMemo()
	{
		for(int i = 0; i < item.memos.Count; i++)
		{
			item.memos[i].IsActive = false;
		}

		GetItem.ItemGet("item_6_paper_01", "メモ", true);
		GetUpScreen.Show("メモ");
		TextWindowShow_Stage("ベタベタの紙");
	}

	/// <summary>
	/// A three-state handler. Once st6_memo_2 is set it does nothing. While memo_ash is hidden, it
	/// spends 灰 (if held) to show the ash. After that, it sets st6_memo_2 and plays the ash
	/// animation. Example: tap with 灰 shows the ash, the next tap animates, and a third tap
	/// returns. Without 灰 the first tap does nothing.
	/// </summary>
	public void OnMemo()
	{
		// 下した後の.
		if(Session.GetBool("st6_memo_2")) return;

		if(!memo_ash.IsRender)
		{
			if(Session.GetBool("灰"))
			{
				GetItem.ItemUsed("灰");
				GetUpScreen.RemoveUpObj("灰");
				memo_ash.IsRender = true;
			}
		}
		else
		{
			Session.SetBool("st6_memo_2", true);
			for(int i = 0; i < memos.Count; i++)
			{
				// Only memos[1] stays rendered; every other entry is hidden.
				memos[i].IsRender = i == 1;
			}
			EventLock(true, true);
			memo_ash_anima.Play("down");
		}
	}

	/// <summary>
	/// Swaps the メモ texture to item_6_paper_02 and removes memo_ash. IMemoAshAnimaFinish then plays
	/// the line and releases input.
	/// </summary>
	public void MemoAshAnimaFinish()
	{
		GetItem.ItemTexChange("item_6_paper_02", "メモ");
		memo_ash.IsActive = false;
		StartCoroutine(IMemoAshAnimaFinish());
	}

	IEnumerator IMemoAshAnimaFinish()
	{
		yield return TextWindowEventShow_Stage("紙に灰");
		yield return null;
		EventLock(false, true);
	}
	
	public void OnBox()
	{
		// 箱ロックを解除してない→参照画像.
		if(!box_lock.IsAnswer)
		{
			stagebehavior.OnBgUpShow("倉庫の右箱ロック");
		}
	}


	private void BoxLockCheck(string value)
	{
		if(value == boxlock_answer)
		{
			EventLock(true, true);
			StartCoroutine(IBoxOpen());
		}
	}

	/// <summary>
	/// Plays the unlock sound and input line, closes the close-up and opens the box. It then shows
	/// 機密文書, closes it and grants 地図, keeping input locked between steps.
	/// </summary>
	IEnumerator IBoxOpen()
	{
		yield return CoroutineCommon.Wait(0.5f);

		var audio = AudioController.Play("lock_open");

		yield return CoroutineCommon.Wait(audio != null ? audio.clipLength : 0.5f);

		// 入力時のセリフ.
		yield return stagebehavior.IInputSerif();

		EventLock(true, true);
		
		yield return CoroutineCommon.Wait(1f);
		
		OnBgUpClose();
		
		EventLock(true, true);
		
		yield return CoroutineCommon.Wait(0.5f);

		audio = AudioController.Play("shelf_box_open");

		for(int i = 0; i < boxs.Count; i++)
		{
			// Only boxs[1] is left active.
			boxs[i].IsActive = i == 1;
		}

		yield return CoroutineCommon.Wait(audio.clipLength);

		GetUpScreen.Show("機密文書");

		// 手に入れた時のセリフ
		yield return TextWindowEventShow_Stage("機密文書ゲット");

		EventLock(true, true);

		yield return CoroutineCommon.Wait(1f);

		GetUpScreen.Close();

		// 赤背景に触れた時のセリフ
		EventLock(true, true);
		yield return TextWindowEventShow_Stage("地図ゲットする前");
		
		//　地図ゲット演出.
		EventLock(true, true);
		
		// This flag makes 忍者刀 usable on bladeflaw, lets UseBlade proceed and enables OnWall's
		// line.
		Session.SetBool("st6_map_get", true);
		GetItem.ItemGet("item_6_map", "地図", true);
		GetUpScreen.Show("地図");

		// 手に入れた時のセリフ
		yield return TextWindowEventShow_Stage("地図ゲット");

		EventLock(true, true);
		yield return null;
		EventLock(false, true);
	}


	// 壁を切る.
	void UseBlade()
	{
		// 地図をゲットしてない.
		if(!Session.GetBool("st6_map_get")) return;

		EventLock(true, true);
		StartCoroutine(IUseBlade());
	}

	/// <summary>
	/// After the slash clip, bladeflaw is rendered and its collider disabled so it cannot be hit
	/// again. Every stairs entry is activated 0.5 s later.
	/// </summary>
	IEnumerator IUseBlade()
	{
		var audio = AudioController.Play("slash");

		yield return CoroutineCommon.Wait(audio.clipLength);
		
		bladeflaw.IsRender = true;
		
		bladeflaw.IsColl = false;

		yield return CoroutineCommon.Wait(0.5f);
	
		for(int i = 0; i < stairs.Count; i++)
		{
			stairs[i].IsActive = true;
		}

		yield return TextWindowEventShow_Stage("壁を切る");
		EventLock(true, true);
		yield return null;

		EventLock(false, true);
	}

	// 壁.
	public void OnWall()
	{
		// The line shows only between getting the map and cutting the wall, read from
		// stairs[0].IsActive; stairs must have at least one entry.
		if(Session.GetBool("st6_map_get") && !stairs[0].IsActive)
		{
			TextWindowShow_Stage("隠し場所");
		}
	}

	// 階段.
	public void OnStairs()
	{
		// Input stays locked because IClear leads straight into the clear screen.
		EventLock(true, true);
		StartCoroutine(IClear());
	}

	#endregion.
}
