/*
 * Runs a sliding-door puzzle in which four doors each hold one of four slots, and a slot is an
 * index into targets. OnDoorDown records the pressed door and the tap point. OnDoorDrelease turns
 * the swipe into a one-slot move, limited by a neighbouring door. Update then slides that door
 * toward the new slot's target. isdown and isupdate allow only one swipe and one slide at a time.
 */
using EscapeSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using StageExtension;
using Malee;

public class St5_Door : MonoBehaviour {

	[SerializeField]
	private float interval = 0.1f;
    [SerializeField]
    private float range = 0.5f;

	[SerializeField]
    [Reorderable]
	private TransformList targets;//動かす先の目標値
    [SerializeField]
    [Reorderable]
    private BgObjEventList doors;//目標値に動かす対象となる物体の集まり
    [SerializeField]
    private BoxCollider2D scroll;//下部分のスクロールの当たり判定
    private float colloff_time;

	private bool isdown;
	private bool isupdate;

	private float starttime;//移動開始タイミング
	private int door_index = 0;
	private int target_index = 0;
	private Vector3 tappoint;
    /// <summary>
    /// Slot of each door, by door number; door n starts in slot n.
    /// </summary>
    private List<int> door_indexs = new List<int>(){ 0, 1, 2, 3 };

    public void OnDoorDown(int index)
	{
		if (isdown || isupdate)	return;
		door_index = index;
		tappoint = InputEventTrigger.BgTapPoint;
		isdown = true;
		starttime = Time.realtimeSinceStartup;
	}

	public void OnDoorDrelease()
	{
        if (!isdown || isupdate) return;
        var result = true;
		isdown = false;
		// A zero-length swipe normalizes to a zero vector, so both dot products are 0, below
		// range, and result stays false.
		var slidepoint = Vector3.Normalize(InputEventTrigger.BgTapPoint - tappoint);

		// Each dot product is the cosine of the swipe's angle from that direction; with range 0.5
		// a swipe counts only within 60 degrees of horizontal.
		float slideleft = Vector3.Dot(Vector3.left, slidepoint);
		float slideright = Vector3.Dot(Vector3.right, slidepoint);

        if (door_index == 0)
        {
            if (door_indexs[door_index] != 0 && slideleft >= range) {
                door_indexs[door_index]--;
            }
            else if (door_indexs[3] > door_indexs[door_index] + 1 && door_indexs[door_index] < 3 && slideright >= range) {
                door_indexs[door_index]++;
            }
            else {
                result = false;
            }
		}
		else if (door_index == 1)
        {
            if (door_indexs[door_index] != 0 && slideleft >= range){
                door_indexs[door_index]--;
            }
            else if (door_indexs[2] > door_indexs[door_index] + 1 && door_indexs[door_index] < 3 && slideright >= range) {
                door_indexs[door_index]++;
            }
            else{
                result = false;
            }
		}
		else if (door_index == 2)
        {
			// Door 2 can move left only while door 1 stays at least one slot behind it; it moves
			// right up to the last slot.
			if (door_indexs[1] < door_indexs[door_index] - 1 && door_indexs[door_index] != 0 && slideleft >= range){
                door_indexs[door_index]--;
			}
            else if (door_indexs[door_index] < 3 && slideright >= range){
                door_indexs[door_index]++;
            }
			else {
				result = false;
			}
		}
		else if (door_index == 3)
        {
			if (door_indexs[0] < door_indexs[door_index] -1 && door_indexs[door_index] != 0 && slideleft >= range){
                door_indexs[door_index]--;
			}
            else if (door_indexs[door_index] < 3 && slideright >= range){
                door_indexs[door_index]++;
            }
			else {
				result = false;
			}
		}

		if (result)	isupdate = true;
	}

	private void Update()
	{
		if (!isupdate) return;

		var target = targets[door_indexs[door_index]].position;
		var time = Time.realtimeSinceStartup - starttime;
		var value = doors[door_index].Position;
		// The step cap time / interval grows each frame, with elapsed time counted from the press
		// in OnDoorDown. MoveTowards never overshoots the target, and z is kept from the door's
		// current position.
		var next = Vector3.MoveTowards(value, target, time / interval);
		next.z = value.z;
		doors[door_index].Position = next;
		if (time >= interval) isupdate = false;
	}
}
