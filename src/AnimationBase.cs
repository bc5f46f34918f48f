/*
 * Pairs an Animator with a state name and a delay in seconds, so the animation can be queued and
 * started later by name.
 */
using UnityEngine;

public class AnimationBase
{
	public Animator _animator;
	public string _aniName;
	public float Delay;

	public AnimationBase(Animator animator, string aniName, float delay = 0.0f)
	{
		_animator = animator;
		_aniName = aniName;
        Delay = delay;
	}

	public void Play()
	{
		_animator.Play(_aniName);
	}
}
