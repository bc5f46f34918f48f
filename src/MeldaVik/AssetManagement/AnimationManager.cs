/*
 * Holds queued animations in one static queue that every instance shares, and plays at most one
 * per OnUpdate call. Each call first counts every queued delay down by the frame time. It then
 * takes the head entry and plays it, or moves it to the back if its delay is still positive.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.Core;
namespace MeldaVik.AssetManagement
{
	public class AnimationManager : SingletonComponent<AnimationManager>
	{
		private static Queue<AnimationBase> _aniQueue = new Queue<AnimationBase>();
		
		public void AddAnimation(AnimationBase animation)
		{
            _aniQueue.Enqueue(animation);
		}

        public void AddAnimation(AnimationBase animation, bool ignoreIfExisting)
        {
            // Duplicates are judged by state name only, so an entry for another Animator with the
            // same name is also skipped.
            if (ignoreIfExisting)
            {
                foreach (AnimationBase queued in _aniQueue)
                {
                    if (queued._aniName == animation._aniName)
                    {
                        return;
                    }
                }
            }
            _aniQueue.Enqueue(animation);
        }

        /// <summary>
        /// Play one in-class animation in the queue per frame.
        /// </summary>
        public void OnUpdate()
        {
            if (_aniQueue.Count > 0)
            {
                foreach (AnimationBase queued in _aniQueue)
                {
                    queued.Delay -= Time.deltaTime;
                }
                // Only the head is examined per call. With A(0.5) then B(0) and 0.1s frames, A
                // goes to the back and B plays on the next call.
                AnimationBase animation = _aniQueue.Dequeue();
                if (animation.Delay > 0)
                {
                    _aniQueue.Enqueue(animation);
                }
                else
                {
                    animation.Play();
                }
            }
        }

        public static AnimationManager Instance
        {
            get { return _Instance; }
        }
	}
}
