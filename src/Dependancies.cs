/*
 * Defines a vertex type and a colour type used by the geometry and JSON code, and a disk cache for
 * files fetched over HTTP. UnityWebCache.OpenFileAsync sends a conditional GET carrying the ETag
 * stored beside a cached copy. On a 304 it reads the cached bytes back, and on a 200 it stores the
 * new body and ETag through WriteCache. Each entry is a body file named by CacheFileName plus a
 * sibling ".tag" file, and on WebGL every change is followed by syncDB.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using LibTessDotNet;
using UnityEngine;
using UnityEngine.Networking;


public struct Vector5
{
    public float x, y, z;
    public float u, v;

    public Vector5(float x, float y, float z, float u, float v)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.u = u;
        this.v = v;
    }

    /// <summary>
    /// Lets a Vector5 go wherever a Vector3 is expected, such as Plane or Vector3.Dot, dropping u
    /// and v.
    /// </summary>
    public static implicit operator Vector3(Vector5 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }
}

/// <summary>
/// Stores channels in 0..1 as built by the JSON converter; the Unity Color cast keeps them.
/// </summary>
public struct Color4 : IEquatable<Color4>
{
    public float R;

    public float G;

    public float B;

    public float A;

    public Color4(float r, float g, float b, float a)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    /// <summary>
    /// Equality compares all four floats exactly, so a colour read from JSON equals one of these
    /// presets only if every channel matches bit for bit.
    /// </summary>
    public static readonly Color4 White = new Color4(1, 1, 1, 1);
    public static readonly Color4 Black = new Color4(0, 0, 0, 1);
    public static readonly Color4 Green = new Color4(0, 1, 0, 1);
    public static readonly Color4 Yellow = new Color4(1, 1, 0, 1);
    public static readonly Color4 Brown = new Color4(0.64705884f, 0.16470589f, 0.16470589f, 1);

    public override bool Equals(object obj)
    {
        return Equals((Color4)obj);
    }

    public bool Equals(Color4 other)
    {
        return other.R == R && other.G == G && other.B == B && other.A == A;
    }

    public override int GetHashCode()
    {
        return (R, G, B, A).GetHashCode();
    }

    public static bool operator ==(Color4 lhs, Color4 rhs)
    {
        return lhs.Equals(rhs);
    }

    public static bool operator !=(Color4 lhs, Color4 rhs)
    {
        return !(lhs == rhs);
    }

    public static implicit operator UnityEngine.Color(Color4 col)
    {
        return new UnityEngine.Color(col.R, col.G, col.B, col.A);
    }
}



class UnityWebCache
{
    /// <summary>
    /// Root for cache files: the persistent data path on most platforms, a fixed IndexedDB-backed
    /// path on WebGL.
    /// </summary>
    readonly string baseDir;
    readonly bool isWeb = false;

    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern void syncDB();

    public UnityWebCache()
    {
        isWeb = Application.platform == RuntimePlatform.WebGLPlayer;

        if (!isWeb)
        {
            baseDir = Application.persistentDataPath;
        }
        else
        {
            // On WebGL the directory is created and synced here; a failure is logged and the cache
            // is still constructed.
            baseDir = "idbfs/valmemex";
            try
            {
                if (!Directory.Exists(baseDir))
                {
                    Directory.CreateDirectory(baseDir);
                }
                if (isWeb)
                {
                    syncDB();// sync the indexedDB and load into memory                  
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

        }
    }

    /// <summary>
    /// Returns the file bytes, or null for an empty name, an unexpected status or any error. With
    /// cacheOnly a success returns a one-byte placeholder, so callers can test for non-null without
    /// holding the data.
    /// </summary>
    public async Task<byte[]> OpenFileAsync(string urlOrName, bool cacheOnly=false)
    {
        if (string.IsNullOrEmpty(urlOrName)) return null;

        try
        {
            using (var www = UnityWebRequest.Get(urlOrName))
            {
                // send the cached etag so the server can answer 304 when the file is unchanged
                var currentEtag = ETag(urlOrName);
                if (!string.IsNullOrEmpty(currentEtag))
                {
                    www.SetRequestHeader("If-None-Match", currentEtag);
                }

                await www.SendWebRequest();

                // 304 - not changed - but read from cache
                if (www.responseCode == 304)
                {
                    Debug.Log("Cache hit: " + urlOrName);
                    // Returns null if the .tag file has vanished since the request was sent,
                    // because GetCache checks it again.
                    return cacheOnly ? new byte[1] :GetCache(urlOrName);
                }
                else if (www.responseCode == 200)// ok the file has been 'touched'.
                {
                    Debug.Log("Cache miss: " + urlOrName);
                    // get etag from headers
                    var newEtag = www.GetResponseHeader("ETag")?.TrimEnd('\n', '\r');

                    var data = www.downloadHandler.nativeData.ToArray();

                    // Without an ETag the body is returned but not cached, so the next request for
                    // it is unconditional.
                    if (!string.IsNullOrEmpty(newEtag))
                    {
                        WriteCache(urlOrName, newEtag, data);
                    }
                    else
                    {
                        Debug.Log("No etag");
                    }

                    return cacheOnly ? new byte[1] : data;
                }

                throw new FileNotFoundException();
            }
        }

        catch (FileNotFoundException)
        {
            Debug.Log($"File {urlOrName} not found");
            return null;
        }
        catch (UnityWebRequestException e)
        {
            Debug.Log($"File {urlOrName}: {e.Message}");
            return null;
        }

        catch (Exception e)
        {
            Debug.LogException(e);
            return null;
        }

    }

    public async Task<Stream> OpenFileStreamAsync(string urlOrName)
    {
        if (string.IsNullOrEmpty(urlOrName)) return null;

        var data = await OpenFileAsync(urlOrName).ConfigureAwait(true);

        if (data != null)
        {
            return new MemoryStream(data);
        }
        return null;
    }


    /// <summary>
    /// The key is the SHA-1 of the lower-cased name as 40 hex digits. Any URL therefore maps to a
    /// valid file name, and names differing only in case share an entry.
    /// </summary>
    public string CacheFileName(string pathname)
    {
        using (var sha1 = SHA1.Create())
            return baseDir + '/' + BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(pathname.ToLower())))
                .Replace("-", "");
    }

    /// <summary>
    /// A null result means no usable entry, including when reading the tag throws.
    /// </summary>
    private string ETag(string pathname)
    {
        var cacheFile = CacheFileName(pathname);

        try
        {
            if (!File.Exists(cacheFile + ".tag")) return null;
            return File.ReadAllText(cacheFile + ".tag");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return null;
        }
    }


    /// <summary>
    /// The tag file marks a complete entry, since WriteCache writes it after the body.
    /// </summary>
    private byte[] GetCache(string pathname)
    {
        if (ETag(pathname) == null) return null;

        // We have cached data
        return File.ReadAllBytes(CacheFileName(pathname));
    }

    /// <summary>
    /// Writes the body before the tag. On failure it tries to delete both and returns false, so the
    /// next request is unconditional.
    /// </summary>
    bool WriteCache(string pathname, string etag, byte[] data)
    {
        var cacheFile = CacheFileName(pathname);

        try
        {
            File.WriteAllBytes(cacheFile, data);
            File.WriteAllText(cacheFile + ".tag", etag);

            if (isWeb)
            {
                syncDB();// sync the indexedDB and load into memory
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogException(e);

            try
            {
                // delete partial writes
                File.Delete(cacheFile + ".tag");
                File.Delete(cacheFile);
                if (isWeb)
                {
                    syncDB();// sync the indexedDB and load into memory
                }
            }
            catch (Exception e2)
            {
                    Debug.Log(e2.Message);
            }

            return false;
        }
    }
}
