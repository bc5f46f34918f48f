/*
 * Shakes the object's local position in x and y, with a strength that falls linearly to zero over
 * the preset's duration. Begin starts or restarts a shake, and Update moves the object each frame
 * until the time runs out, then puts it back.
 */
using System;
using UnityEngine;

namespace MeldaVik.Effects
{
    /// <summary>
    /// Shakes the object it sits on (the camera) around its resting position, fading out over the preset's duration.
    /// </summary>
    public class CameraShake : MonoBehaviour
    {
        /// <summary>
        /// Serializable, so the presets below can be edited in the Inspector.
        /// </summary>
        [Serializable]
        public class Preset
        {
            public float duration;
            public float strength;

            public Preset(float duration, float strength)
            {
                this.duration = duration;
                this.strength = strength;
            }
        }

        public Preset lightAttack = new Preset(0.15f, 0.03f);
        public Preset normalAttack = new Preset(0.25f, 0.06f);
        public Preset strongAttack = new Preset(0.4f, 0.12f);
        public Preset dropUnit = new Preset(0.2f, 0.05f);

        private Preset _current;
        private float _elapsed;
        private Vector3 _restPosition;

        public void Begin(Preset preset)
        {
            // The resting position is taken only when no shake is running, so a shake that starts
            // mid-shake keeps the first resting position and not a shaken one.
            if (_current == null)
            {
                _restPosition = transform.localPosition;
            }
            _current = preset;
            _elapsed = 0f;
        }

        private void Update()
        {
            if (_current == null)
            {
                return;
            }

            _elapsed += Time.deltaTime;
            if (_elapsed >= _current.duration)
            {
                // The end of the shake puts the object exactly back at rest.
                transform.localPosition = _restPosition;
                _current = null;
                return;
            }

            // For strongAttack (0.4 s, 0.12), at 0.1 s the strength is 0.12 × (1 − 0.25) = 0.09,
            // and at 0.3 s it is 0.03.
            float strength = _current.strength * (1f - _elapsed / _current.duration);
            transform.localPosition = _restPosition + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f) * strength;
        }
    }
}
