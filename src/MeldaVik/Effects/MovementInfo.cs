/*
 * Where a moving effect starts and ends, with its rotation, set once through the constructor and
 * kept in public fields.
 */
using UnityEngine;

namespace MeldaVik.Effects
{
    public class MovementInfo
    {
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public Quaternion Rotation;

        public MovementInfo(Vector3 start, Vector3 end, Quaternion rotation)
        {
            StartPosition = start;
            EndPosition = end;
            Rotation = rotation;
        }
    }
}
