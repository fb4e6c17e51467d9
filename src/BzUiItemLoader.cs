using UnityEngine;

public class BzUiItemLoader : MonoBehaviour {

    /// <summary>
    /// Start and Update are empty, so these fields only hold values for other code to read.
    /// </summary>
    public int m_ItemIndex     = -1;
    public bool m_AutoLoaded   = false;

    public GameObject m_ItemPrefab;

    // Use this for initialization
    void Start ()
    {
        
    }

    // Update is called once per frame
    void Update ()
    {
        
    }
}
