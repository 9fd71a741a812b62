/*
 * Stores an asset's icon, title and headed text sections, each with link text and a URL.
 */
using UnityEngine;
using System;

public class ReadmeBE2 : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
