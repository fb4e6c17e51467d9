/*
 * Keeps a UISprite following the mouse as a cursor, and lets other code swap its image through
 * static methods that act on the one registered instance. Start caches the original atlas and
 * sprite name, which Clear restores; each Set resizes the sprite and calls Update so the new image
 * is placed at once.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class UICursor : MonoBehaviour
{
    static public UICursor instance;

    public Camera uiCamera;

    Transform	mTrans;
    UISprite    mSprite;
    UIAtlas     mAtlas;
    string      mSpriteName;

    //----------------------------
    void Awake() { instance = this; }
    void OnDestroy() { instance = null; }

    //----------------------------
    void Start ()
    {
        mTrans = transform;
        mSprite = GetComponentInChildren<UISprite>();

        if (uiCamera == null)
        {
            // If uiCamera is still null after this, Update places the cursor in pixels from the
            // screen centre instead.
            uiCamera = Camera.current;
        }

        Debug.Log(uiCamera);

        if (mSprite != null)
        {
            mAtlas        = mSprite.atlas;
            mSpriteName   = mSprite.spriteName;

            // Depth is raised to at least 100 so the cursor draws above widgets with lower depth.
            if (mSprite.depth < 100)
            {
                mSprite.depth = 100;
            }
        }
    }

    //----------------------------
    void Update ()
    {
        Vector3 pos = Input.mousePosition;

        if (uiCamera != null)
        {
            // Mouse pixels become viewport coordinates clamped to 0 to 1, so x 480 on a 960-wide
            // screen gives 0.5 and the cursor never leaves the screen.
            pos.x = Mathf.Clamp01( pos.x / Screen.width);
            pos.y = Mathf.Clamp01( pos.y / Screen.height);
            mTrans.position = uiCamera.ViewportToWorldPoint(pos);
        
            if (uiCamera.isOrthoGraphic)
            {
                
                // With an orthographic camera the local position is rounded to whole units.
                Vector3 localPos     = mTrans.localPosition;
                localPos.x           = Mathf.Round(localPos.x);
                localPos.y           = Mathf.Round(localPos.y);
                mTrans.localPosition = localPos;
                
            }
        }
        else
        {
            // Without a camera the position is measured from the screen centre: mouse (100, 50) on
            // an 800 by 600 screen gives (-300, -250).
            pos.x -= Screen.width * 0.5f;
            pos.y -= Screen.height * 0.5f;
            
            pos.x = Mathf.Round(pos.x);
            pos.y = Mathf.Round(pos.y);
            
            mTrans.localPosition = pos;            
        }
    }

    //----------------------------
    static public void Clear()
    {
        if (UICursor.instance != null && UICursor.instance.mSprite != null)
        {
            Set(UICursor.instance.mAtlas, UICursor.instance.mSpriteName);
        }
    }

    static public void Set(UIAtlas atlas, string sprite)
    {
        if (UICursor.instance != null && UICursor.instance.mSprite)
        {
            UICursor.instance.mSprite.atlas      = atlas;
            UICursor.instance.mSprite.spriteName = sprite;
            UICursor.instance.mSprite.MakePixelPerfect();
            UICursor.instance.Update();
        }
    }

    static public void Set(GameObject buttonBackground)
    {
        Debug.Log(UICursor.instance);
        if (UICursor.instance != null)
        {
            Debug.Log(UICursor.instance.mSprite);
        }

        if (UICursor.instance != null && UICursor.instance.mSprite)
        {
            // The background must carry a UISprite, whose atlas and sprite name are copied onto
            // the cursor.
            UISprite sprite = buttonBackground.GetComponent<UISprite>();

            UICursor.instance.mSprite.atlas = sprite.atlas;
            UICursor.instance.mSprite.spriteName = sprite.spriteName;
            UICursor.instance.mSprite.MakePixelPerfect();
            UICursor.instance.Update();
        }
    }
}
