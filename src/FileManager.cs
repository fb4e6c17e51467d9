/*
 * Saves the UI camera's view as a PNG in two steps. ScreenShot checks the platform, makes sure the
 * persistent data folder exists, picks a timestamped path and sets a pending flag. The next
 * LateUpdate renders the camera into an off-screen texture, encodes it, writes the file and clears
 * the flag. A caller can take IsScreenShot back at false with a non-null FileUrl as a finished
 * capture.
 */
using UnityEngine;
using System.IO;

public class FileManager : MonoBehaviour 
{
    const string NAME_SCREEN_SHOT = "screenshot";
    
    static FileManager _instance;
    Camera captureCamera;

    string file_url;
    bool isScreenShot = false;
    
    public static FileManager GetInstance()
    {
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(FileManager)) as FileManager;
    
            if (!_instance)
            {
                var container = new GameObject("FileManager");
                _instance = container.AddComponent<FileManager>();
            }
        }
        return _instance;
    }
    
    /// <summary>
    /// On platforms outside this list, ScreenShot returns early with FileUrl left null.
    /// </summary>
    bool ValidOS()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.OSXDashboardPlayer:
                return true;
                
            default:
                break;
        }
        
        return false;
    }
    
    void Awake()
    {
        isScreenShot = false;
        // Throws in Awake unless an object named "UI Camera" with a Camera component exists.
        captureCamera = GameObject.Find("UI Camera").GetComponent<Camera>();
    }
    
    public string FileUrl
    {
        get { return file_url; }
        private set { file_url = value; }
    }
    
    public bool IsScreenShot
    {
        get { return isScreenShot; }
        private set { isScreenShot = value; }
    }
    
    public void ScreenShot()
    {
        // Reset first, so an unsupported platform leaves no stale path and no pending capture.
        IsScreenShot = false;
        FileUrl = null;
        
        if (!ValidOS())
        {
            return;
        }
        
        string saveDirectory = Application.persistentDataPath;
        
        if (!Directory.Exists(saveDirectory))
        {
            // Only the immediate parent folder is created explicitly before the folder itself.
            string makeDirs = saveDirectory;
            makeDirs = makeDirs.Substring(0, makeDirs.LastIndexOf('/'));
            
            if (Directory.Exists(makeDirs) == false)
            {
                Directory.CreateDirectory(makeDirs);
            }
            
            Directory.CreateDirectory(saveDirectory);
        }
        
        // Names follow screenshotyyyy-MM-dd_HH-mm-ss.png, so two captures within one second share
        // a path, and the later file replaces the earlier one.
        FileUrl = string.Format("{0}/{1}{2}.png", saveDirectory, NAME_SCREEN_SHOT, System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        
        IsScreenShot = true;
    }
    
    /// <summary>
    /// Runs after all Update calls, so the capture sees that frame's final UI state.
    /// </summary>
    void LateUpdate()
    {
        if (IsScreenShot)
        {
            RenderTexture screenTexture = new RenderTexture(Screen.width, Screen.height, 24);
            captureCamera.targetTexture = screenTexture;
            
            print(screenTexture);
            
            Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            captureCamera.Render();
            
            // ReadPixels copies from RenderTexture.active, so the render target must be made
            // active before reading.
            RenderTexture.active = screenTexture;
            
            screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);

            // Setting the target back to null sends the camera's output to the screen again.
            captureCamera.targetTexture = null;
            
            RenderTexture.active = null;
            
            Destroy(screenTexture);
            
            byte[] bytes = screenShot.EncodeToPNG();
            Destroy(screenShot);
            File.WriteAllBytes(FileUrl, bytes);
            
            IsScreenShot = false;
        }
    }
    
    public static string DataPath2Url(string inDataPath)
    {
        string output;
        
        if (inDataPath == null)
        {
            output = null;
        } else {
            output = "file:///" + inDataPath;
        }
        return output;
    }
}
