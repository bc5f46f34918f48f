/*
 * On start, sets the object's local yaw to the game camera's world yaw and keeps its other two
 * angles.
 */
using UnityEngine;
using TMPro;
using MeldaVik.FiendLegion.Managers;

public class MultiTargetDisplay : MonoBehaviour {
    public TextMeshProUGUI text;

    public void Start()
    {
        Vector3 euler = transform.localEulerAngles;
        euler.y = GameManager.cameraController.transform.eulerAngles.y;
        transform.localEulerAngles = euler;
    }
}
