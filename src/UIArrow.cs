using MeldaVik.Utility;
using UnityEngine;

public class UIArrow : MonoBehaviour
{
    private LineRenderer _lineRenderer;
    private GameObject _cursor;
    private GameObject _line;
    private float _scrollSpeed = 1f;//arbitrary, picked what looked good
    // Use this for initialization
    void Start()
    {
        _cursor = GameObjectHelper.GetChild(this.gameObject, "Cursor");
        _line = GameObjectHelper.GetChild(this.gameObject, "Line");
        _lineRenderer = _line.GetComponent<LineRenderer>();
        _lineRenderer.positionCount = 2;//set 2 points for the start and end
    }

    // Update is called once per frame
    void Update()
    {
        var direction = _cursor.transform.position - _line.transform.position;
        _lineRenderer.SetPosition(0, _line.transform.position);
        // Pulls the end back 0.08 toward the origin so it sits under the cursor. If both points
        // coincide, the normalized direction is zero and the end lands on the cursor.
        _lineRenderer.SetPosition(1, _cursor.transform.position - direction.normalized * 0.08f);//add a slight offset at the end so it fit better under the cursor

        var dist = Vector3.Distance(_line.transform.position, _cursor.transform.position);
        // Tiles twice per unit of length so the pattern keeps its density as the arrow stretches.
        // A distance of 3 gives 6 repeats.
        _lineRenderer.material.mainTextureScale = new Vector3(dist * 2, 1, 1);// the 2 multiplayer was tested for good results

        //scroll the texture
        var offset = Time.time * _scrollSpeed;
        _lineRenderer.material.SetTextureOffset("_MainTex", new Vector2(-offset, 0));
    }

    public void SetPosition(Vector3 origin, Vector3 mouse)
    {
        gameObject.SetActive(true);
        // SetPosition can run before Start on an inactive object, so the children are looked up
        // here as well.
        if(_cursor == null || _line == null)
        {
            _cursor = GameObjectHelper.GetChild(gameObject, "Cursor");
            _line = GameObjectHelper.GetChild(gameObject, "Line");
        }
        // The cursor is lifted 0.2 above the mouse point and held at a fixed rotation.
        GameObjectHelper.SetPosition(_cursor, mouse + Vector3.up * 0.2f);
        GameObjectHelper.SetPosition(_line, origin);
        GameObjectHelper.SetRotation(_cursor, new Vector3(90, 0, 0));
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
