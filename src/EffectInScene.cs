/*
 * While move is set, shifts the object by speed/100 each frame, including in the editor, grows
 * speed by acceleration, and resets it to the origin beyond range.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EffectInScene : MonoBehaviour
{
	public Vector3 speed;
	public Vector3 acceleration;
	public bool move;
	public int range = 10;

	private void Update()
	{
		if (move)
		{
			transform.position = new Vector3(transform.position.x + speed.x / 100.0f, transform.position.y + speed.y / 100.0f, transform.position.z + speed.z / 100.0f);
			speed += acceleration;

			if (Vector3.Distance(Vector3.zero, transform.position) > range)
				transform.position = Vector3.zero;
		}
	}
}
