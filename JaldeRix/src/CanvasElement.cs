namespace JaldeRix
{
    /// <summary>
    /// A class that represents the CSS of UIelement
    /// </summary>
    public class CanvasElement
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>
        /// The top CSS of an UIElement.
        /// </value>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the bottom.
        /// </summary>
        /// <value>
        /// The  bottom CSS of an UIElement.
        /// </value>
        public double Bottom { get; set; }

        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>
        /// The  left CSS of an UIElement.
        /// </value>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the right.
        /// </summary>
        /// <value>
        /// The  right CSS of an UIElement.
        /// </value>
        public double Right { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The  width CSS of an UIElement.
        /// </value>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The  height CSS of an UIElement.
        /// </value>
        public double Height { get; set; }
    }
}
