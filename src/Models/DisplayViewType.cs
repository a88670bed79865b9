namespace BelleFen.DigitalDispalySignage.Models
{
    /// <summary>
    /// Stored as a byte; the numeric values 0 to 5 are fixed, so reordering would change stored or
    /// sent values.
    /// </summary>
    public enum DisplayViewType : byte
    {
        /// <summary>
        /// Adjust the size of each image proportionately to 
        /// fit the screen with no part of the image missing.
        /// </summary>
        fit = 0,
        /// <summary>
        /// Adjust the size of each image proportionately 
        /// to fill the screen totally.
        /// </summary>
        fill = 1,
        /// <summary>
        /// Resize each image to fit the screen exactly. 
        /// No space around the image but distortion is possible.
        /// </summary>
        stretch = 2,
        /// <summary>
        /// Vertically tile images at their original size
        /// </summary>
        tile = 3,
        /// <summary>
        /// Place each image in the center of its 
        /// enclosing view at its original size
        /// </summary>
        center = 4,
        /// <summary>
        /// Stretch or resize an image to fit a wider 
        /// enclosing view (like a panorama) most effectively. 
        /// </summary>
        span = 5

    }
}
