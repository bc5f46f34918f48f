/*
 * Adds uvAnimationRate times the frame time to the offset each frame; the offset keeps growing
 * while hidden, but it is applied only while the renderer is enabled.
 */
using UnityEngine;

public class ScrollingUVs_Layers : MonoBehaviour
{
    public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
    public string textureName = "_MainTex";

    Vector2 uvOffset = Vector2.zero;
    private Renderer renderer;
	void Start()
	{
		renderer = GetComponent<MeshRenderer>();
	}
    void LateUpdate()
    {
        uvOffset += ( uvAnimationRate * Time.deltaTime );
        if( renderer.enabled )
        {
            renderer.material.SetTextureOffset( textureName, uvOffset );
        }
    }
}
