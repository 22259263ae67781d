/*
 * Drives the photo mode overlay. Update fades the shutter, rebuilds the status text from the
 * public fields that UpdateStats sets, hides UIParent while the right mouse button is held, and
 * starts TakeScreenshot on a left click during that hold. TakeScreenshot captures the screen at
 * the end of the frame into a temporary render texture, copies it into an RGB24 texture, writes a
 * PNG to the screenshots directory, frees both textures and sets the shutter to black for Update
 * to fade out.
 */
using Falcon.Constants;
using System;
using System.Collections;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
public class PhotoModeUI : MonoBehaviour
{
    [Header("Status")]
    public float FieldOfView = 90f;
    public int CameraSpeed = 120;
    public int Altitude = 1000;
    public int Heading = 123;

    [Header("References")]
    [SerializeField] TextMeshProUGUI statusBox;
    [SerializeField] GameObject UIParent;
    [SerializeField] Image Shutter;

    /// <summary>
    /// Static, so every instance shares it; it is cleared and refilled each frame.
    /// </summary>
    static StringBuilder builder = new StringBuilder();

    private void OnEnable()
    {
        ShowUI(true);
    }

    private void Update()
    {
        var newColor = Shutter.color;
        // Alpha falls by 4 per second of unscaled time, so the black flash after a screenshot
        // clears in 0.25 s even when Time.timeScale is 0.
        newColor.a = Mathf.MoveTowards(newColor.a, 0f, 4f * Time.unscaledDeltaTime);
        Shutter.color = newColor;

        builder.Clear();
        builder.AppendLine("<b>Photo mode</b>");
        // The TextMeshPro pos tag puts every value at the same column; the formats pad values, so
        // a field of view of 90 shows "90.0", heading 7 shows "007" and altitude 5 shows "05".
        builder.AppendFormat("Field of view: <pos=180>{0:00.0}\n", FieldOfView);
        builder.AppendFormat("Camera speed: <pos=180>{0}\n", CameraSpeed);
        builder.AppendFormat("Altitude: <pos=180>{0:00}\n", Altitude);
        builder.AppendFormat("Heading: <pos=180>{0:000}\n", Heading);

        if(Input.GetMouseButtonDown(1))
        {
            ShowUI(false);
        }
        else if (Input.GetMouseButtonUp(1))
        {
            ShowUI(true);
        }
        // This only fires while the right button is held, which is while the check above keeps
        // UIParent hidden.
        if(Input.GetMouseButtonDown(0) && Input.GetMouseButton(1))
        {
            StartCoroutine(TakeScreenshot());
        }

        statusBox.text = builder.ToString();
    }

    public IEnumerator TakeScreenshot()
    {
        // We should only read the screen after all rendering is complete
        yield return new WaitForEndOfFrame();

        // Create a render texture the size of the screen
        var renderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);

        // Create a RenderTexture to draw to vs. just reading the screen
        // From: https://docs.unity3d.com/ScriptReference/ScreenCapture.CaptureScreenshot.html
        ScreenCapture.CaptureScreenshotIntoRenderTexture(renderTexture);

        Graphics.Blit(null, renderTexture);

        // This time we need to create a non-HDR texture to store our final image into that we'll be able to save as PNG via EncodeToPNG()
        var screenshotTexture2D = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false, true);

        // Read the pixels from our RenderTexture
        var copyToRect = new Rect(Screen.width / 2 - (renderTexture.width / 2), Screen.height / 2 - (renderTexture.height / 2), renderTexture.width, renderTexture.height);
        screenshotTexture2D.ReadPixels(copyToRect, 0, 0);
        screenshotTexture2D.Apply();

        // Encode to PNG
        var bytes = screenshotTexture2D.EncodeToPNG();

        try
        {
            Directories.VerifyDirectory(Directories.Screenshots);
            var now = DateTime.Now;
            // The name is the product name plus the local time as year, month and day, then hour,
            // minute and second, each zero-padded; two shots in the same second get the same name,
            // and the later write replaces the earlier file.
            var filename = $"{Application.productName}-{now.Year:0000}{now.Month:00}{now.Day:00}-{now.Hour:00}{now.Minute:00}{now.Second:00}.png";
            File.WriteAllBytes(Path.Combine(Directories.Screenshots, filename), bytes);
        }
        catch (Exception ex)
        {
            // A failure while creating the directory or writing the file is logged and not
            // rethrown, so the cleanup below still runs.
            Debug.LogError(ex.Message);
            Debug.LogError("Could not save screenshot!");
        }

        // Both textures are freed on every path, and the black shutter is then set to signal the
        // capture.
        RenderTexture.ReleaseTemporary(renderTexture);
        Destroy(screenshotTexture2D);
        Shutter.color = Color.black;
    }

    /// <summary>
    /// Only stores the values; they appear in the status box on the next Update.
    /// </summary>
    public void UpdateStats(float fieldOfView, int speed, int altitude, int heading)
    {
        FieldOfView = fieldOfView;
        CameraSpeed = speed;
        Altitude = altitude;
        Heading = heading;
    }

    public void ShowUI(bool show)
    {
        UIParent.SetActive(show);
    }
}
}
