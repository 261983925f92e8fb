/*
 * TextView that applies a typeface loaded from the app's assets, using the path given in its
 * customFont layout attribute. Construction always passes through the three-argument constructor,
 * which reads the attribute and calls SetCustomFont. That method can also be called at any later
 * point.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

using AndroidX.AppCompat.Widget;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomControls
{
    public class CustomFontTextView : Android.Widget.TextView
    {
        #region Constructor

        protected CustomFontTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public CustomFontTextView(Context context) : this(context, null)
        {

        }

        public CustomFontTextView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {

        }

        public CustomFontTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Android.Content.Res.TypedArray ta = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomFonts);
            String fontPath = ta.GetString(Resource.Styleable.CustomFonts_customFont);

            SetCustomFont(fontPath);
            // Recycling comes last because reading from a recycled TypedArray is not allowed.
            ta.Recycle();
        }

        #endregion

        public string MyFont
        {
            get; set;
        }

        #region Public Methods

        public void SetCustomFont(string asset)
        {
            Typeface tf;
            TypefaceStyle typefaceStyle;
            try
            {
                tf = Typeface.CreateFromAsset(Context.Assets, asset);
            }
            catch (System.Exception e)
            {
                // A missing or bad asset is logged here, and the view keeps whatever typeface it
                // already had.
                Log.Error("_Xamdroid", string.Format("Could not get Typeface: {0} Error: {1}", asset, e));
                return;
            }

            if (tf != null)
            {
                // Reuses the style of the current typeface when there is one, so only the family
                // changes; otherwise the text is drawn as Normal.
                typefaceStyle = TypefaceStyle.Normal;
                if (Typeface != null)
                    typefaceStyle = Typeface.Style;

                SetTypeface(tf, typefaceStyle);
            }
        }
        #endregion
    }
}
