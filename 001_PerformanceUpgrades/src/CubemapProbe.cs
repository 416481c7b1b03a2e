/*
 * Captures a cubemap from this object's position. It points a camera along six axis rotations,
 * grabs a centered square of the screen after each frame renders, resamples and flips it, and
 * writes it into one cubemap face and a PNG under Assets/Cubemaps. CreateCubemap starts the
 * MakeCubemap coroutine, which drives the other helpers in order: capture, resize, flip, then
 * save. Each written file is passed to P4Add with a changelist looked up or created by name. At
 * the end the finished cubemap and its relative path are left in cubemapToSave and cubemapPath,
 * and refreshAssets and saveAssets are raised.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class CubemapProbe : MonoBehaviour
{
    public int resolution = 256;
    public string cubemapName = "NewCubemap";

    public bool refreshAssets = false;
    public bool saveAssets = false;

    public Cubemap cubemapToSave;
    public string cubemapPath;

    /// <summary>
    /// Changelist number set in MakeCubemap and reused by every P4Add call during that run,
    /// including the calls inside SaveTextureToFile.
    /// </summary>
    int changeList;

    /// <summary>
    /// Suffix counter for unique names. It is never reset, so numbering carries on from the last
    /// value across runs.
    /// </summary>
    int index = 0;

    Texture2D CaptureScreen()
    {
        Texture2D screenCapture;
        int w = Screen.width;
        int h = Screen.height;
        // Takes a height-by-height square centered horizontally. For example, 1920x1080 gives x =
        // (1920-1080)*0.5 = 420, a 1080x1080 region. ReadPixels reads the current render target,
        // so this must run after rendering, which MakeCubemap ensures by waiting for end of frame.
        Rect rectangle = new Rect((w - h) * 0.5f, 0, h, h);
        screenCapture = new Texture2D(h, h, TextureFormat.RGB24, false);
        screenCapture.ReadPixels(rectangle, 0, 0, false);
        screenCapture.Apply();

        return screenCapture;
    }

    void SaveTextureToFile(Texture2D texture, string fileName)
    {
        byte[] file = texture.EncodeToPNG();
        char slash = Path.DirectorySeparatorChar;

        string folderName = Application.dataPath + slash + "Cubemaps";

        if (!Directory.Exists(folderName))
        {
            Directory.CreateDirectory(folderName);
            EB.Perforce.Perforce.P4Add(folderName, changeList);
        }

        string filepath = folderName + slash + fileName;

        // FileMode.Create overwrites an existing file of the same name.
        FileStream stream = File.Open(filepath, FileMode.Create);
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(file);
        stream.Close();

        refreshAssets = true;

        EB.Perforce.Perforce.P4Add(filepath, changeList);
    }

    Texture2D Resize(Texture2D sourceTex, int Width, int Height)
    {
        Texture2D newTex = new Texture2D(Width, Height, sourceTex.format, true);

        Color[] newPixels = new Color[Width * Height];

        for (int y = 0; y < Height; y++)
        {
            for (int x = 0; x < Width; x++)
            {
                // Samples at x/Width, the left edge of each target pixel. For example, Width 256
                // and x 128 give u = 0.5.
                float u = (x * 1.0f) / Width;
                float v = (y * 1.0f) / Height;

                newPixels[((y * Width) + x)] = sourceTex.GetPixelBilinear(u, v);
            }
        }

        newTex.SetPixels(newPixels);
        newTex.Apply();

        return newTex;
    }

    Texture2D Flip(Texture2D sourceTex)
    {
        Texture2D newTex = new Texture2D(sourceTex.width, sourceTex.height, sourceTex.format, true);

        for (int y = 0; y < sourceTex.height; y++)
        {
            for (int x = 0; x < sourceTex.width; x++)
            {
                // Row y of the result comes from source row height-1-y, which reverses the
                // vertical order.
                Color pixel = sourceTex.GetPixel(sourceTex.width + x, sourceTex.height - 1 - y);
                newTex.SetPixel(x, y, pixel);
            }
        }

        return newTex;
    }

    public void CreateCubemap()
    {
        StartCoroutine(MakeCubemap());
    }

    IEnumerator MakeCubemap()
    {
        char slash = Path.DirectorySeparatorChar;

        string nameToUse = cubemapName;

        // Probes names until none exists. For example, if NewCubemap_cubemap.cubemap is present,
        // the next candidate is NewCubemap_01, with ToString("00") padding to two digits.
        while (File.Exists(Application.dataPath + slash + "Cubemaps" + slash + nameToUse + "_cubemap.cubemap"))
        {
            index++;
            nameToUse = cubemapName + "_" + index.ToString("00");
        }

        changeList = 0;

        string changeListName = "Created Cubemap: " + nameToUse;

        changeList = EB.Perforce.Perforce.GetChangelist(changeListName);

        // -1 from GetChangelist means no changelist has that name, so one is created.
        if (changeList == -1)
        {
            changeList = EB.Perforce.Perforce.CreateChangelist(changeListName);
        }

        Cubemap cm = new Cubemap(resolution, TextureFormat.RGB24, true);

        // The probe's own renderer is hidden during capture so its mesh does not appear in the
        // faces. It is re-enabled after the loop.
        if (GetComponent<Renderer>())
            GetComponent<Renderer>().enabled = false;

        // Indexes match the faces array, so rotations[i] is the orientation captured into
        // faces[i].
        Quaternion[] rotations = {Quaternion.Euler (-90, 0, 0), // Up
                                     Quaternion.Euler (0, 90, 0), // Right
                                     Quaternion.Euler (0, 0, 0), // Front
                                     Quaternion.Euler (90, 0, 0), // Down
                                     Quaternion.Euler (0, -90, 0), // Left
                                     Quaternion.Euler (0, 180, 0)}; // Back

        CubemapFace[] faces = {CubemapFace.PositiveY, // Up
                               CubemapFace.PositiveX, // Right
                               CubemapFace.PositiveZ, // Front
                               CubemapFace.NegativeY, // Down
                               CubemapFace.NegativeX, // Left
                               CubemapFace.NegativeZ}; // Back



        Texture2D face = new Texture2D(resolution, resolution, TextureFormat.RGB24, true);
        face.wrapMode = TextureWrapMode.Clamp;

        Camera cam = GetComponent<Camera>();
        if (cam == null)
            cam = gameObject.AddComponent<Camera>();

        // A 90 degree field of view makes each capture cover exactly one cube face. Maximum depth
        // draws this camera after all others, so the screen holds its view when captured.
        cam.fieldOfView = 90.0f;
        cam.depth = float.MaxValue;

        for (int i = 0; i < 6; i++)
        {
            transform.rotation = rotations[i];
            // Waiting for end of frame lets the new rotation render before CaptureScreen reads the
            // screen.
            yield return new WaitForEndOfFrame();

            face = CaptureScreen();
            face = Resize(face, resolution, resolution);
            face = Flip(face);

            Color[] faceColours = face.GetPixels();

            cm.SetPixels(faceColours, faces[i], 0);

            // The enum name becomes part of the file name, for example NewCubemap_PositiveY.png.
            SaveTextureToFile(face, nameToUse + "_" + faces[i] + ".png");
        }

        // Called once after all six faces are set, pushing the pixels to the GPU.
        cm.Apply();

        string folderName = "Assets" + slash + "Cubemaps";

        if (cm)
        {
            if (!Directory.Exists(folderName))
            {
                EB.Debug.Log("Folder: " + folderName + " does not exist, creating now");
                Directory.CreateDirectory(folderName);
            }

            string fileName = folderName + slash + nameToUse + "_cubemap.cubemap";

            cubemapToSave = cm;

            // Stored relative to the project as Assets/Cubemaps/<name>_cubemap.cubemap, while the
            // P4Add below uses the absolute dataPath form of the same file.
            cubemapPath = fileName;

            EB.Perforce.Perforce.P4Add(Application.dataPath + slash + "Cubemaps" + slash + nameToUse + "_cubemap.cubemap", changeList);
        }

        DestroyImmediate(face);

        if (GetComponent<Renderer>())
            GetComponent<Renderer>().enabled = true;

        refreshAssets = true;
        saveAssets = true;

        // Waits half a second before the directory checkout at the end.
        yield return new WaitForSeconds(0.5f);

        EB.Perforce.Perforce.P4CheckoutDirectory(Application.dataPath + slash + "Cubemaps" + slash, changeList);
    }
}
