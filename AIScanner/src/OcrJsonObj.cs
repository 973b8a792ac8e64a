/*
 * Field-only classes nest a response: code and message wrap data holding text content, integer
 * location arrays and a recognition id.
 */
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

public class OcrJsonObj
{
    public string code;
    public string message;
    public Data data;
}

public class Data
{
    public Recognition recognition;
    public string[] content;
    public int[][] loc;
}
public class Recognition
{
    public string ocrId;
    public OcrLinesList ocrLinesList;
}
public class OcrLinesList
{
}
