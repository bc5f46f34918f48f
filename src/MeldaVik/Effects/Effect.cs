/*
 * Asset that describes an effect: its prefab, how long it lasts, how it moves, its sound and
 * volume, its camera shake, and flags for facing and attachment.
 */
using UnityEngine;

namespace MeldaVik.Effects
{
    public class Effect : ScriptableObject
    {
        public GameObject Prefab;
        public float Duration;
        public FXMoveType MoveType;
        public AudioClip Audio;
        public float Volumn = 1f;
        public CameraShakeType ShakeType;
        public bool faceTarget;
        public bool detachOnStop;
        public bool attached;
    }
}
