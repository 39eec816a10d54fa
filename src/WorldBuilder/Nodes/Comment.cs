/*
 * Serializable record of one editor comment box: its title, body text, position, size, tint color
 * and whether the text is shown.
 */
using System;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    [Serializable]
    public class Comment
    {
        public bool IsTextVisible;
        public string Name = "New Comment";
        public Vector2 Position = Vector2.zero;
        public Vector2 Size = Vector2.one;
        public Vector4 Color = new Vector4(0.25f, 0.5f, 0.6f, 0.1f);
        public string Text = "";
    }
}
