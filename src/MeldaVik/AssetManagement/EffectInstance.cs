/*
 * Wraps one pooled particle-effect GameObject and moves it through FXState: Ready, then Playing in
 * Play, Finished in Stop, and Dormant a fixed buffer later, which is the state FXManager looks for
 * when reusing an instance. Play activates the object, places it at the movement start, plays
 * optional audio and schedules an optional camera shake, then either tweens the object from start
 * to end over Duration or sets a timer for Duration. Both of those paths end in Stop, which halts
 * emission and later deactivates and restores the object through Reset.
 */
using DigitalRuby.Tween;
using MeldaVik.Core;
using MeldaVik.Effects;
using MeldaVik.Utility;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.AssetManagement
{
    public class EffectInstance
    {
        /// <summary>
        /// Seconds between Finished and Dormant, used as a timer delay in Stop; during this window
        /// the pool does not hand the instance out, and particles already emitted can still play
        /// out.
        /// </summary>
        private const int DURATION_BUFFER = 5;

        private Effect Effect;

        private FXMoveType MoveType;
        private CameraShakeType ShakeType;

        /// <summary>
        /// Parent the object had at construction, which is the FXManager object for pooled
        /// instances; Reset and detachOnStop put the object back under it.
        /// </summary>
        private Transform DefaultParent;

        /// <summary>
        /// Easing curve picked in Play from MoveType and handed to the tween as its scale function.
        /// </summary>
        private Func<float, float> tween;

        private AudioClip Audio;
        private float Volume;

        public GameObject Instance;
        public MovementInfo MovementInfo;
        public float Duration;

        public FXState State = FXState.Ready;

        /// <summary>
        /// DefaultParent is read from the object's current parent here, so the object must already
        /// sit under the parent it should return to.
        /// </summary>
        public EffectInstance(Effect effect, GameObject instance, MovementInfo movement)
        {
            Effect = effect;
            Instance = instance;
            MovementInfo = movement;

            MoveType = effect.MoveType;
            Duration = effect.Duration;
            Audio = effect.Audio;
            Volume = effect.Volumn;

            ShakeType = effect.ShakeType;

            DefaultParent = instance.transform.parent;
        }

        public void Play()
        {
            State = FXState.Playing;
            Instance.SetActive(true);
            // GetComponentInChildren returns the first ParticleSystem found; Play also starts its
            // child systems by default.
            Instance.GetComponentInChildren<ParticleSystem>().Play();

            if (MovementInfo != null)
            {
                GameObjectHelper.SetPosition(Instance, MovementInfo.StartPosition);

                if (Effect.faceTarget)
                {
                    // Turns the object's forward axis toward the end point before any movement
                    // starts.
                    Instance.transform.LookAt(MovementInfo.EndPosition);
                }
            }

            if (Audio != null)
            {
                SoundManager.PlaySound(Audio, Volume);
            }

            if (ShakeType != CameraShakeType.None)
            {
                CameraShake shaker = CameraHelper.Shaker;

                if (ShakeType == CameraShakeType.Light)
                {
                    // The shake starts 0.1 seconds after Play, and the lambda uses the shaker
                    // captured at that moment.
                    TimeManager.Instance.RegisterTimer(0.1f, ()=> shaker.Begin(shaker.lightAttack));
                }
                else if (ShakeType == CameraShakeType.Normal)
                {
                    TimeManager.Instance.RegisterTimer(0.1f, ()=>shaker.Begin(shaker.normalAttack));
                }
                else if (ShakeType == CameraShakeType.Strong)
                {
                    TimeManager.Instance.RegisterTimer(0.1f, ()=>shaker.Begin(shaker.strongAttack));
                }
            }

            // Moving needs both a move type and MovementInfo; otherwise a positive Duration only
            // sets a stop timer, and with Duration 0 nothing here stops the effect, so it stays
            // Playing until something else calls Stop.
            if (MoveType != FXMoveType.None && MovementInfo != null)
            {
                if (MoveType == FXMoveType.Linear)
                {
                    tween = TweenScaleFunctions.Linear;
                }
                else if (MoveType == FXMoveType.Cubic)
                {
                    tween = TweenScaleFunctions.CubicEaseInOut;
                }

                // Each call gets its own tween key from the unique integer; the progress callback
                // writes the interpolated position every step, and completion calls Stop.
                Instance.Tween("fx" + MathHelper.GetUniqueInteger(), MovementInfo.StartPosition,
                 MovementInfo.EndPosition, Duration, tween,
                 (t2) => { GameObjectHelper.SetPosition(Instance, t2.CurrentValue); },
                (t) => { Stop(); });
            }
            else if(Duration > 0f)
            {
                TimeManager.Instance.RegisterTimer(Duration, () => {
                    Stop();
                });
            }
        }

        /// <summary>
        /// Only the camera's local yaw is copied; the effect's own x and z rotation are kept.
        /// </summary>
        public void AlignToCamera(Transform cameraTransform)
        {
            Vector3 eulerAngles = Instance.transform.localEulerAngles;
            eulerAngles.y = cameraTransform.localEulerAngles.y;

            Instance.transform.localEulerAngles = eulerAngles;
        }

        public void Stop()
        {
            if (Instance == null)
            {
                Debug.LogWarning("Instance is null for effect " + Effect.Prefab.name);
                return;
            }

            ParticleSystem particleSystem = Instance.GetComponentInChildren<ParticleSystem>();
            particleSystem.Stop(true);

            // An object that is already inactive in the hierarchy is reset at once instead of
            // waiting for the buffer timer.
            if (!Instance.activeInHierarchy)
            {
                Reset();
            }

            if (Effect.detachOnStop)
            {
                // Reparents right away, so for the buffer period the remaining particles no longer
                // follow the object the effect was attached to.
                Instance.transform.SetParent(DefaultParent);
            }

            State = FXState.Finished;

            TimeManager.Instance.RegisterTimer(DURATION_BUFFER, () =>
            {
                State = FXState.Dormant;

                // Unity's object check is false for a destroyed GameObject, for example after
                // FXManager.CleanUp, so Reset is skipped for it.
                if (Instance)
                {
                    Reset();
                }
            });
        }

        /// <summary>
        /// Restores scale and rotation from the prefab because AddEffectToPlay sets scale to one
        /// and Play or AlignToCamera may rotate the object.
        /// </summary>
        private void Reset()
        {
            Instance.SetActive(false);
            Instance.transform.SetParent(DefaultParent);

            Instance.transform.localScale = Effect.Prefab.transform.localScale;
            Instance.transform.localRotation = Effect.Prefab.transform.localRotation;
        }
    }
}
