using UnityEngine;

using MeldaVik.Effects;

namespace MeldaVik.Utility
{
    public static class CameraHelper
    {
        public static CameraShake Shaker
        {
            get
            {
                GameObject cam = GameObject.Find("Main Camera");
                if (cam)
                {
                    return cam.GetComponent<CameraShake>();
                }
                return null;
            }
        }

        public static Camera GetCamera(string name)
        {
            GameObject go = GameObject.Find(name);
            if (go != null)
            {
                return go.GetComponent<Camera>();
            }
            return null;
        }

        public static Vector3 ScreenToWorld(Camera uiCamera, Camera targetCamera, Vector3 position, float depth)
        {
            Vector3 v3 = uiCamera.WorldToScreenPoint(position);
            v3.z = depth;
            return targetCamera.ScreenToWorldPoint(v3);
        }

        /// <summary>
        /// https://stackoverflow.com/questions/66034671/calculate-the-4-points-frustum-corners-are-projected-onto-to-plane-in-front-of-c
        /// </summary>
        public static Vector3[] GetCorners(this Camera camera, float distance)
        {
            Vector3[] corners = new Vector3[4];
            Transform transform = camera.transform;
            float fov = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            float aspect = camera.aspect;
            float height = distance * Mathf.Tan(fov);
            float width = height * aspect;
            // UpperLeft
            corners[0] = transform.position - (transform.right * width);
            corners[0] += transform.up * height;
            corners[0] += transform.forward * distance;
            // UpperRight
            corners[1] = transform.position + (transform.right * width);
            corners[1] += transform.up * height;
            corners[1] += transform.forward * distance;
            // LowerLeft
            corners[2] = transform.position - (transform.right * width);
            corners[2] -= transform.up * height;
            corners[2] += transform.forward * distance;
            // LowerRight
            corners[3] = transform.position + (transform.right * width);
            corners[3] -= transform.up * height;
            corners[3] += transform.forward * distance;
            return corners;
        }

        public static RaycastHit GetPointerPositionInWorldSpace(this Camera camera, string layer)
        {
            int layerMask = LayerMask.GetMask(layer);
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100, layerMask))
            {
                return hit;
            }
            return default;
        }
    }
}
