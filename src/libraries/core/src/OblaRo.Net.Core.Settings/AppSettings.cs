namespace OblaRo.Settings
{
    public class AppSettings
    {
        public ImageStamperSettings ImageStamper { get; set; } = new ImageStamperSettings();
    }

    public class ImageStamperSettings
    {
        /// <summary>Dots per inch at which a stamped image is rasterised (a page is 11 inches high).</summary>
        public int RasterizeDpi { get; set; } = 300;
    }

    public class ExhibitStickerSettings
    {
    }
}
