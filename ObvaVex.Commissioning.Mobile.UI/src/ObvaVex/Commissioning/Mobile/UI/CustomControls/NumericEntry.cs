using System;

using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// Custom Entry for numeric keyboard.
    /// </summary>
    public class NumericEntry : Entry
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether [show line].
        /// </summary>
        /// <value><c>true</c> if [show line]; otherwise, <c>false</c>.</value>
        public Boolean ShowLine { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show shadow].
        /// </summary>
        /// <value><c>true</c> if [show shadow]; otherwise, <c>false</c>.</value>
        public Boolean ShowShadow { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [select all on focus].
        /// </summary>
        /// <value><c>true</c> if [select all on focus]; otherwise, <c>false</c>.</value>
        public Boolean SelectAllOnFocus { get; set; }

        /// <summary>
        /// Gets or sets the hilight background color.
        /// </summary>
        /// <value>The hilight background color.</value>
        public String HilightBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the padding.
        /// </summary>
        /// <value>The padding.</value>
        public String Padding { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ObvaVex.Commissioning.Mobile.UI.CustomControls.NumericEntry"/> class.
        /// </summary>
        public NumericEntry()
        {
            this.ShowLine = true;
            this.ShowShadow = false;
            this.SelectAllOnFocus = false;
            this.HilightBackgroundColor = String.Empty;
            this.Padding = null;
        }

        #endregion
    }
}
