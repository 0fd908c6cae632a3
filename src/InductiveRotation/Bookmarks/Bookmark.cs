/*
 * Plain data record of one saved view: camera placement, iteration and limit settings, mask and
 * mode options, renderer type and an optional image path. BookmarkManager fills and applies it and
 * stores lists of them through XmlSerializer, which reads and writes these public settable
 * properties.
 */
using InductiveRotation.PatternRenderers;
using InductiveRotation.TextureHandlers;
using SlimDX;
using System.Xml.Serialization;

namespace InductiveRotation.Bookmarks
{
    // Some silly helper classes to manage storing and editing bookmarks.
    public class Bookmark
    {
        public string Title { get; set; }
        public Vector2 CameraTranslation { get; set; }
        public float CameraScale { get; set; }
        public int Iterations { get; set; }
        public bool AspectRatio { get; set; }
        public bool Boundaries { get; set; }
        public int LBound { get; set; }
        public int HBound { get; set; }
        public string ImageUri { get; set; }
        public bool UseMask { get; set; }
        public int Mode { get; set; }
        public PivotStrategy PivotStrategy { get; set; }
        /// <summary>
        /// Assembly-qualified type name, passed to Type.GetType on restore to rebuild the renderer.
        /// </summary>
        public string RenderType { get; set; }
        public ShapeType MaskType { get; set; }
        public bool AlphaEnable { get; set; }
    }
}
