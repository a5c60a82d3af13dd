/*
 * Runs one stage, set up the same way as the other stage managers. IInit wires the background,
 * toolbar, clear screen and window-lock callback, OnNinguMove filters ningu drags and
 * OnNinguRelease acts on them. 水遁 then 火遁 on the right vase sets "st7_suiton" and "st7_vase_fire".
 * Once the memo is held, tapping the vase wets it and changes its texture. Both parts can be
 * joined in the upper view or placed one by one through OnUseBoxKey, and filling both slots opens
 * the box that holds the memo. Entering windowlock_answer unlocks the window, and opening it ends
 * in IClear through WindowAnimaFinish.
 */
using UnityEngine;
using System.Collections;
using StageExtension;
using EscapeSystem;
using UI;
using Malee;

public class Stage07 : BaseGameManager {

	/// <summary>
	/// scroll is deactivated when 水遁 is taken; parts is indexed 0 and 1 by OnGetParts.
	/// </summary>
	[System.Serializable]
	public class Item
	{
		public BgObjEvent scroll;

		[Reorderable]
		public BgObjEventList parts;
	}

	#region SerializeField.

	[SerializeField]
	private Item item;

	[SerializeField]
	private Text3DLock window_lock;

	[SerializeField]
	private Animator window_anima;

	[SerializeField]
	private BgObjEvent windowlock;

	[SerializeField]
	private Animator vase_anima;
	
	// 紙の奥側.
	[SerializeField]
	private Animator memo_anima;

	[SerializeField]
	private BgObjEvent boxkey;

	[SerializeField]
	private BgObjEvent box;

	[SerializeField]
	private SpriteRenderer door;

	// 右側の箱にあるパーツ.
	[SerializeField, Reorderable]
	private BgObjEventList box_parts;

	// 左側の小箱にあるパーツ.
	[SerializeField, Reorderable]
	private BgObjEventList smallbox_parts;

	#endregion.

	private StageBehavior stagebehavior;

	/// <summary>
	/// Matched exactly in WindowLockCheck; a match also sets window_lock.IsAnswer, which OnWindow
	/// reads.
	/// </summary>
	private string windowlock_answer = "そよ風";

	protected override IEnumerator IInit()
	{
		// ToolBarの初期化を待ちます.
		yield return base.IInit();

		// 背景移動.
		BgMove("隠し部屋", "隠し部屋");

		GetToolBar.SetLocation();

		stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();
		stagebehavior.Init(this);

		if(fadetime > 0 && clearanima)
		{
			GetClear.FadeInit(fadetime, GetClear.EventStart);
		}
		// Dust is cleared before the clear screen's callback runs.
		GetClear.OnShow += IClean;

		OnBgShowEvent += (bgtag) => {
			OnBgShow(bgtag);
		};

		OnBgCloseEvent += (bgtag) => {
			OnBgClose(bgtag);
		};

		// 巻物/手裏剣/ 灰 / メモ1 / パーツ2/ 忍者刀
		Ningu.GetItems(new int[]{0, 1, 5, 6, 2, 3});

		window_lock.OnCheck += WindowLockCheck;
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

	IEnumerator IClean(System.Action action)
	{
		yield return IDustClean();

		yield return null;

		// ポヨヨンからの後処理（必要な場合）.
		if(action != null) action();
	}

	IEnumerator IClear()
	{
		// カードゲットの前に、シーン所定の後処理.
		yield return CoroutineCommon.Wait(0.5f);
		
		AllBgUpClose();
		GetUpScreen.AllClose(false);

		EventLock(UI.ToolBarType.All, true);

		yield return TextWindowEventShow_Stage("クリア");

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
	/// Enforces the vase order. 水遁 is valid on "rightvase" only before st7_suiton, and 火遁 only
	/// after it. Example: a first 水遁 drag gives IsUse true; once UseSuiton sets the flag, 水遁 gives
	/// false and 火遁 gives true.
	/// </summary>
	protected override void OnNinguMove(GameObject hitobj, DragDropNingu item)
	{
		base.OnNinguMove(hitobj, item);

		stagebehavior.ScrollMove(hitobj, item);

		if(item.IsIndexCheck(UINingu.Index.水遁))
		{
			item.IsUse = hitobj.name == "rightvase" && !Session.GetBool("st7_suiton");
		}
		else if(item.IsIndexCheck(UINingu.Index.火遁))
		{
			item.IsUse = hitobj.name == "rightvase" && Session.GetBool("st7_suiton");
		}
	}

	/// <summary>
	/// Release matches only by name, so the order comes from IsUse above; only the 火遁 path untags
	/// the vase.
	/// </summary>
	protected override void OnNinguRelease(GameObject hitobj, DragDropNingu item)
	{
		base.OnNinguRelease(hitobj, item);
		
		stagebehavior.ScrollRelease(hitobj, item);

		if(item.IsIndexCheck(UINingu.Index.水遁) && hitobj.name == "rightvase")
		{
			UseSuiton();
		}
		else if(item.IsIndexCheck(UINingu.Index.火遁) && hitobj.name == "rightvase")
		{
			hitobj.tag = "Untagged";
			UseKaton();
		}
	}

	public void OnGetSuiton()
	{
		EventLock(true, true);

		item.scroll.IsActive = false;

		StartCoroutine(Ningu.IGetNingu(UINingu.Index.水遁, "巻物ゲット"));
	}

	/// <summary>
	/// The flag is set at once, before the water animation ends, and input stays locked until
	/// VaseAnimaFinish.
	/// </summary>
	void UseSuiton()
	{
		AudioController.Play("water");

		// フラッグをオンに.
		Session.SetBool("st7_suiton", true);

		EventLock(true, true);

		vase_anima.Play("water");
 	}

	void UseKaton()
	{
		EventLock(true, true);

		StartCoroutine(IUseKaton());
	}

	/// <summary>
	/// Waits the boiling clip, or 0.5 s when Play returns null, before the vase's "fire" state.
	/// </summary>
	IEnumerator IUseKaton()
	{
		var audio = AudioController.Play("boiling_opening");
		yield return CoroutineCommon.Wait(audio != null ? audio.clipLength : 0.5f);
		vase_anima.Play("fire");
	}

	/// <summary>
	/// "fire" sets st7_vase_fire, which OnVase needs before the memo can be wetted. "water" stops
	/// the water sound with a 0.2 fade and plays a line. Any other tag leaves input locked.
	/// </summary>
	public void VaseAnimaFinish(string finishtag)
	{
		
		if(finishtag == "fire")
		{
			Session.SetBool("st7_vase_fire", true);
			StartCoroutine(IVaseAnimaFinish(false));
		}
		else if(finishtag == "water")
		{
			StartCoroutine(IVaseAnimaFinish(true));
		}
	}

	IEnumerator IVaseAnimaFinish(bool iswater)
	{
		if(iswater)
		{
			AudioController.Stop("water", 0.2f);
			yield return TextWindowEventShow_Stage("水瓶に水遁");
			EventLock(true, true);
		}

		yield return null;
		EventLock(false, true);
	}

	/// <summary>
	/// Index 0 maps to item_7_parts_01 and パーツ1, and any other index to item_7_parts_02 and パーツ2.
	/// The index must exist in item.parts.
	/// </summary>
	public void OnGetParts(int index)
	{
		item.parts[index].IsActive = false;
		var itemtag = index == 0 ? "item_7_parts_01" : "item_7_parts_02";
		var name = index == 0 ? "パーツ1" : "パーツ2";

		GetItem.ItemGet(itemtag, name, true);
		GetUpScreen.Show(name);
	}

	/// <summary>
	/// Joins the parts when one is held and the other is the object shown in the upper view.
	/// Example: holding パーツ1 while パーツ2 is shown uses both, grants パーツ and removes the two upper
	/// objects.
	/// </summary>
	public void OnPartsConect()
	{
		var isConect = (Session.GetBool("パーツ1") && GetUpScreen.GetUpObjTag == "パーツ2")
					 || (Session.GetBool("パーツ2") && GetUpScreen.GetUpObjTag == "パーツ1");

		if(isConect)
		{
			GetItem.ItemUsed("パーツ1", "パーツ2");
			GetItem.ItemGet("item_7_parts_03", "パーツ", true);
			GetUpScreen.Show("パーツ");
			GetUpScreen.RemoveUpObj("パーツ1", "パーツ2");
		}
	}

	#region BgObjEvent.

	/// <summary>
	/// Flag checks run in priority order: the memo is checked first, then whether 水遁 is held,
	/// then the first visit.
	/// </summary>
	public void OnVase()
	{
		// メモゲット済.
		if(Session.GetBool("メモ"))
		{
			// With メモ held but no fire yet, tapping the vase does nothing.
			if(Session.GetBool("st7_vase_fire"))
			{
				EventLock(true, true);
				StartCoroutine(IMemoWet());
			}
		}
		// 水遁ゲット済.
		else if(Ningu[(int)UINingu.Index.水遁])
		{
			if(!Session.GetBool("st7_suiton"))
			{
				// STセリフ.
				TextWindowShow_Stage("水瓶");
			}
			else if(!Session.GetBool("st7_vase_fire") && Session.GetBool("st7_suiton"))
			{
				// 共通セリフ
				TextWindowShow_Common("水瓶の板");
			}
		}
		// 初回.
		else
		{
			TextWindowShow_Common("水瓶");
		}
	}

	/// <summary>
	/// Shows the memo and waits 0.5 s before the "wet" state. MemoWetAnimaFinish then swaps the
	/// texture to item_7_notes_02 and plays the line.
	/// </summary>
	IEnumerator IMemoWet()
	{
		GetUpScreen.Show("メモ");
		EventLock(true, true);

		yield return CoroutineCommon.Wait(0.5f);

		memo_anima.Play("wet");
	}

	public void MemoWetAnimaFinish()
	{
		GetItem.ItemTexChange("item_7_notes_02", "メモ");

		EventLock(true, true);

		StartCoroutine(IMemoWetAnimaFinish());
	}

	IEnumerator IMemoWetAnimaFinish()
	{
		yield return TextWindowEventShow_Stage("紙にお湯");
		EventLock(true, true);
		yield return null;
		EventLock(false, true);
	}

	/// <summary>
	/// Checks held items in order: パーツ, then パーツ1, then パーツ2. A single part fills its slot in
	/// box_parts and smallbox_parts, and the box opens only when the other slot is already active.
	/// Example: パーツ1 activates slot 0, then パーツ2 activates slot 1 and finds slot 0 active, so
	/// ILeftBoxOpen runs.
	/// </summary>
	public void OnUseBoxKey()
	{
		// パーツ2入り.
		if(Session.GetBool("パーツ"))
		{
			StartCoroutine(ILeftBoxOpen());
		}
		else if(Session.GetBool("パーツ1"))// 1.
		{
			GetItem.ItemUsed("パーツ1");
			GetUpScreen.RemoveUpObj("パーツ1");
			// 出現.
			box_parts[0].IsActive = true;
			smallbox_parts[0].IsActive = true;

			if(box_parts[1].IsActive)
			{
				StartCoroutine(ILeftBoxOpen());
			}
		}
		else if(Session.GetBool("パーツ2"))// 2.
		{
			GetItem.ItemUsed("パーツ2");
			GetUpScreen.RemoveUpObj("パーツ2");
			// 出現.
			box_parts[1].IsActive = true;
			smallbox_parts[1].IsActive = true;

			if(box_parts[0].IsActive)
			{
				StartCoroutine(ILeftBoxOpen());
			}
		}
	}

	/// <summary>
	/// Spends パーツ and activates every box_parts entry. After the input line and close-up, it
	/// renders the box, reactivates boxkey and grants メモ with the item_7_notes_01 texture.
	/// </summary>
	IEnumerator ILeftBoxOpen()
	{
		GetItem.ItemUsed("パーツ");
		GetUpScreen.RemoveUpObj("パーツ");

		EventLock(true, true);

		for(int i = 0; i < box_parts.Count; i++)
		{
			box_parts[i].IsActive = true;
		}

		// 入力時のセリフ.
		yield return stagebehavior.IInputSerif();

		EventLock(true, true);
		
		yield return CoroutineCommon.Wait(0.5f);
		
		OnBgUpClose();
		
		EventLock(true, true);

		yield return CoroutineCommon.Wait(0.5f);

		AudioController.Play("shelf_box_open");

		box.IsRender = true;

		boxkey.IsActive = true;

		yield return CoroutineCommon.Wait(0.5f);

		GetItem.ItemGet("item_7_notes_01", "メモ", true);
		GetUpScreen.Show("メモ");

		EventLock(true, true);
	
		// セリフ
		yield return TextWindowEventShow_Stage("メモゲット");

		EventLock(true, true);
		yield return null;
		EventLock(false, true);
	}

	/// <summary>
	/// Once the lock is solved, this plays "open", whose end reaches WindowAnimaFinish.
	/// </summary>
	public void OnWindow()
	{
		if(window_lock.IsAnswer)
		{
			EventLock(true, true);
			AudioController.Play("door");
			window_anima.Play("open");
		}
		else
		{
			TextWindowShow_Common("開かない");
		}
	}

	private void WindowLockCheck(string value)
	{
		if(value == windowlock_answer)
		{
			window_lock.IsAnswer = true;

			EventLock(true, true);

			StartCoroutine(IWindowSuccessFull());
		}
	}

	/// <summary>
	/// After the unlock sound, input line and close-up, window_anima plays "lockopen".
	/// </summary>
	IEnumerator IWindowSuccessFull()
	{
		yield return CoroutineCommon.Wait(0.5f);

		var audio = AudioController.Play("lock_open");

		yield return CoroutineCommon.Wait(audio != null ? audio.clipLength : 0.5f);

		// 参照画像出現時のセリフ.
		yield return stagebehavior.IInputSerif();

		EventLock(true, true);
		
		yield return CoroutineCommon.Wait(1f);
		
		OnBgUpClose();
		
		EventLock(true, true);

		yield return CoroutineCommon.Wait(0.5f);

		window_anima.Play("lockopen");
	}

	/// <summary>
	/// IClear is started only from the "open" branch, after the door sprite is hidden.
	/// </summary>
	public void WindowAnimaFinish(string finishtag)
	{
		if(finishtag == "lockopen")
		{
			StartCoroutine(IWindowLockOpenFinish());
		}
		else if(finishtag == "open")
		{
			door.enabled = false;
			StartCoroutine(IClear());
		}
	}

	/// <summary>
	/// Removes the window lock object and releases input a frame later.
	/// </summary>
	IEnumerator IWindowLockOpenFinish()
	{
		windowlock.IsActive = false;

		yield return null;

		EventLock(false, true);
	}

	#endregion.
}
