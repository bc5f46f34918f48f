/*
 * Eases a transform's local position and scale toward target values. Update calls ManualUpdate
 * every frame, and ManualUpdate can also be called directly. Init or InitDefault records start
 * values and sets the targets equal to them, the SetTarget methods move the targets, and the
 * ResetTarget methods send them back to the recorded start values.
 */
using UnityEngine;

public class Delta : MonoBehaviour
{
	private static byte DEFAULT_FPS = 60;

	public Vector3 startPos;
	public Vector3 startScale;

	public Vector3 targetPos;
	public Vector3 targetScale;

	public float posDeltaMod;
	public float scaleDeltaMod;

	public Vector3 speed;

	/// <summary>
	/// pulling rate mod per second
	/// </summary>
	/// <param name="pos"></param>
	/// <param name="scale"></param>
	/// <param name="posDeltaMod"></param>
	/// <param name="scaleDeltaMod"></param>
	public void Init(Vector3 pos, Vector3 scale, float posDeltaMod = 0.8f, float scaleDeltaMod = 0.8f)
	{
		startPos = pos;
		startScale = scale;

		targetPos = startPos;
		targetScale = startScale;

		this.posDeltaMod = posDeltaMod;
		this.scaleDeltaMod = scaleDeltaMod;
	}

	/// <summary>
	/// pulling rate mod per second
	/// </summary>
	/// <param name="posDeltaMod"></param>
	/// <param name="scaleDeltaMod"></param>
	public void InitDefault(float posDeltaMod = 0.8f, float scaleDeltaMod = 0.8f)
	{
		Init(transform.localPosition, transform.localScale, posDeltaMod, scaleDeltaMod);
	}

	private void Update()
	{
		ManualUpdate();
	}

	private void Reset()
	{
		// Reset captures only the scale; startPos and targetPos keep whatever they held.
		startScale = transform.localScale;
		targetScale = startScale;
	}

	public void ManualUpdate()
	{
		transform.localPosition = Transition(transform.localPosition, targetPos, posDeltaMod);
		transform.localScale = Transition(transform.localScale, targetScale, scaleDeltaMod);
	}

	public void SetTargetPos(Vector3 pos, float deltaMod = -1)
	{
		targetPos = pos;
		// A negative deltaMod, the default -1, keeps the current rate.
		if (deltaMod >= 0)
			posDeltaMod = deltaMod;
	}
	public void SetTargetScale(Vector3 scale, float deltaMod = -1)
	{
		targetScale = scale;
		if (deltaMod >= 0)
			scaleDeltaMod = deltaMod;
	}

	public void ResetTargetPos(float deltaMod = -1)
	{
		SetTargetPos(startPos, deltaMod);
	}
	public void ResetTargetScale(float deltaMod = -1)
	{
		SetTargetScale(startScale, deltaMod);
	}

	public static float Transition(float value, float target, float rate)
	{
		value -= target;
		// The remaining offset is multiplied by rate raised to the number of 60 fps frames
		// elapsed, so the decay does not depend on frame rate: with rate 0.8 and deltaTime 1/60
		// the offset shrinks to 0.8 of itself, and with deltaTime 1/30 it shrinks to 0.64. A rate
		// of 1 freezes the value and 0 snaps it to the target.
		value *= Mathf.Pow(rate, Time.deltaTime * DEFAULT_FPS);
		value += target;

		return value;
	}

	public static Vector3 Transition(Vector3 value, Vector3 target, float rate)
	{
		value -= target;
		value *= Mathf.Pow(rate, Time.deltaTime * DEFAULT_FPS);
		value += target;

		return value;
	}
}
