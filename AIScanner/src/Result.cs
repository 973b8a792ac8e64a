/*
 * Serializable holder pairing a text string with index and x-position integer arrays, textures and
 * a detail string.
 */
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class Result
{
    public string text;
    public int[] PicRealIndex;
    public int[] PicRealPos_X;
    public int[] PicIndex;
    public Texture2D[] textures;
    public string imageDetail;
}
