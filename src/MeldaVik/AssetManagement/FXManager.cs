/*
 * Pools EffectInstance objects by effect name and schedules their playback. AddEffectToPlay reuses
 * a Dormant instance or instantiates the prefab under the manager, applies movement and parent,
 * and puts the instance in one of two queues; nothing plays until OnUpdate runs. OnUpdate plays
 * the sequential queue one at a time, holding the rest while its head is Playing, and turns to the
 * non-queued set only when the sequential queue is empty. The pool and queues are static, so they
 * are shared and persist until CleanUp.
 */
using MeldaVik.Core;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.AssetManagement
{
    public class FXManager : SingletonComponent<FXManager> 
    {
        /// <summary>
        /// Keyed by effect.name; lists only grow, until CleanUp, so each holds as many instances as
        /// were ever needed at the same time for that effect.
        /// </summary>
        private static Dictionary<string, List<EffectInstance>> _fxPool = new Dictionary<string, List<EffectInstance>>();
        /// <summary>
        /// Instances that must play one after another, in the order they were added.
        /// </summary>
        private static Queue<EffectInstance> _fxQueue = new Queue<EffectInstance>();
        /// <summary>
        /// Instances played as soon as OnUpdate finds them Ready; a Finished or Dormant one is
        /// dropped from this queue on its next pass.
        /// </summary>
        private static Queue<EffectInstance> _nonQueuedFx = new Queue<EffectInstance>();

        public static FXManager Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Destroys every pooled GameObject through AssetManager before clearing; Stop timers still
        /// pending afterwards skip Reset because the destroyed object tests false.
        /// </summary>
        public void CleanUp()
        {
            foreach(KeyValuePair<string, List<EffectInstance>> fx in _fxPool)
            {
                foreach(EffectInstance effect in fx.Value)
                {
                    AssetManager.Instance.DestroyInstance(effect.Instance);
                }
            }

            _fxPool.Clear();
            _nonQueuedFx.Clear();
            _fxQueue.Clear();
        }

        /// <summary>
        /// Returns null for a null effect or a missing prefab. needQueue picks the sequential
        /// queue, and needAttach chooses between parenting under parent and only aligning to the
        /// camera.
        /// </summary>
        public EffectInstance AddEffectToPlay(Effect effect, GameObject parent, bool needQueue = false, MovementInfo movement = null, bool needAttach = true)
        {
            if (effect != null)
            {
                if (effect.Prefab == null)
                {
                    return null;
                }

                EffectInstance instance = null;

                // The first request for an effect name creates its list together with the first
                // instance.
                if (!_fxPool.ContainsKey(effect.name))
                {
                    _fxPool[effect.name] = new List<EffectInstance>();

                    GameObject go = GameObject.Instantiate(effect.Prefab, Instance.transform);
                    go.SetActive(false);
                    instance = new EffectInstance(effect, go, movement);

                    _fxPool[effect.name].Add(instance);
                }
                else
                {
                    foreach (EffectInstance inst in _fxPool[effect.name])
                    {
                        // Finished instances still inside their buffer are skipped; the first
                        // Dormant one is reused and set back to Ready.
                        if (inst.State == FXState.Dormant)
                        {
                            instance = inst;
                            instance.State = FXState.Ready;
                            break;
                        }
                    }

                    if (instance == null)
                    {
                        GameObject go = GameObject.Instantiate(effect.Prefab, Instance.transform);
                        go.SetActive(false);
                        instance = new EffectInstance(effect, go, movement);

                        _fxPool[effect.name].Add(instance);
                    }
                }

                // A null movement keeps whatever MovementInfo a reused instance already had.
                if (movement != null)
                {
                    instance.MovementInfo = movement;
                }

                // Runs only when the parent differs from the current one; with needAttach false
                // the object stays under its current parent and takes the camera's yaw instead.
                if (parent != null && parent.transform != instance.Instance.transform.parent)
                {
                    if (needAttach)
                    {
                        // Passing false keeps local values, so the object takes its place relative
                        // to the new parent; the position is then set explicitly below.
                        instance.Instance.transform.SetParent(parent.transform, false);
                    }
                    else
                    {
                        if (GameManager.cameraController != null)
                            instance.AlignToCamera(GameManager.cameraController.transform);
                    }

                    // Scale is forced to one here; Reset later restores the prefab scale.
                    instance.Instance.transform.localScale = Vector3.one;
                    GameObjectHelper.SetPosition(instance.Instance, parent.transform.position);
                }

                if (needQueue)
                {
                    _fxQueue.Enqueue(instance);
                }
                else
                {
                    _nonQueuedFx.Enqueue(instance);
                }

                return instance;
            }

            return null;
        }

        /// <summary>
        /// Matches by current transform parent, so only effects attached to that transform are
        /// stopped; they become Finished and OnUpdate removes them from the queues.
        /// </summary>
        public void CancelFx(Transform parent)
        {
            foreach(EffectInstance instance in _nonQueuedFx)
            {
                if (instance.Instance.transform.parent == parent)
                {
                    instance.Stop();
                }
            }

            foreach(EffectInstance instance in _fxQueue)
            {
                if (instance.Instance.transform.parent == parent)
                {
                    instance.Stop();
                }
            }
        }

        /// <summary>
        /// Not Unity's Update, so the owner of the game loop has to call it each frame.
        /// </summary>
        public void OnUpdate()
        {
            if(_fxQueue.Count > 0)
            {
                for(int i = 0; i < _fxQueue.Count; i++)
                {
                    // Always works on the head. A Ready head is played and becomes Playing, so the
                    // next iteration returns; a Finished head is dequeued so the following one can
                    // start. With [A Finished, B Ready], A is removed this call and B plays on a
                    // later call.
                    EffectInstance instance = _fxQueue.Peek();

                    if (instance.State == FXState.Playing)
                    {
                        return;
                    }
                    else if (instance.State == FXState.Ready)
                    {
                        instance.Play();
                    }
                    else if (instance.State == FXState.Finished)
                    {
                        _fxQueue.Dequeue();
                    }
                }
            }
            else
            {
                // The non-queued effects wait whenever anything is left in the sequential queue.
                if(_nonQueuedFx.Count > 0)
                {
                    for(int i = 0; i < _nonQueuedFx.Count; i++)
                    {
                        // Rotates the queue: Ready ones are played and put back, Playing ones are
                        // put back, and any other state is not re-enqueued, which removes it.
                        EffectInstance instance = _nonQueuedFx.Dequeue();

                        if (instance.State == FXState.Ready)
                        {
                            instance.Play();
                            _nonQueuedFx.Enqueue(instance);
                        }
                        else if (instance.State == FXState.Finished)
                        {
                            continue;
                        }
                        else if (instance.State == FXState.Playing)
                        {
                            _nonQueuedFx.Enqueue(instance);
                        }
                    }
                }
            }
        }
    }
}
