// Stand-in for TextMesh Pro: plain, the text component holds its text and colours and draws nothing.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Serializable]
    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomLeft = bottomLeft;
            this.bottomRight = bottomRight;
        }
    }

    /// <summary>
    /// The text and colours are only stored here; TextMesh Pro rebuilds and draws the text mesh
    /// from them.
    /// </summary>
    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public VertexGradient colorGradient { get; set; }
        public Color32 outlineColor { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
