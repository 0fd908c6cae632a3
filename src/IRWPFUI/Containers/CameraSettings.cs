namespace IRWPFUserInterface.Containers
{
    /// <summary>
    /// The camera's settings, edited in the settings window.
    /// </summary>
    public class CameraSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraSettings"/> class.
        /// </summary>
        public CameraSettings()
        {
            // One wheel step zooms in by 1.1 or out by 1/1.1, so an up step followed by a down
            // step returns to the same scale.
            this.ZoomFactor = 1.1;
            // Copied onto the LOD camera only when a compute renderer is created.
            this.LodMaxLevels = 5;
        }

        /// <summary>
        /// Gets or sets the factor one step of the mouse wheel zooms by.
        /// </summary>
        public double ZoomFactor { get; set; }

        /// <summary>
        /// Gets or sets the number of levels the level-of-detail camera zooms before it renders the pattern anew.
        /// </summary>
        public int LodMaxLevels { get; set; }
    }
}
