/*
 * Spins its object every frame, even in the editor, by speed degrees per second.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RotateObject : MonoBehaviour
{
    public Vector3 speed;
    
    private void Update()
    {
        transform.Rotate((speed * Time.deltaTime));
    }
}
