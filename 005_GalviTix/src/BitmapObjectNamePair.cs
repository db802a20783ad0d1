namespace GalviTix
{
    using System.Windows;

    /// <summary>
    /// This class just stores Control-Bitmap pairs.  Used for populating tab controls being turned into help 
    /// documents.
    /// </summary>
    internal class BitmapObjectNamePair
    {
        private string mObjectName;
        private System.Drawing.Bitmap mControlBitmap;
        private FrameworkElement mControl;
        /// <summary>
        /// The path of the image for tabbed images.  Something like "Parent Window | TabItem1 | TabItem2 | etc...
        /// </summary>
        private string mPathDescription;

        /// <summary>
        /// Page ids are joined with "|" after the form id, for example "MainForm|Tab1|Tab2".
        /// </summary>
        internal string PathDescription
        {
            get
            {
                return mPathDescription;
            }
            set
            {
                mPathDescription = value;
            }
        }

        internal FrameworkElement Control
        {
            get
            {
                return mControl;
            }
            set
            {
                mControl = value;
            }
        }

        internal System.Drawing.Bitmap ControlBitmap
        {
            get
            {
                return mControlBitmap;
            }
            set
            {
                mControlBitmap = value;
            }
        }
        internal string ObjectName
        {
            get
            {
                return mObjectName;
            }
            set
            {
                mObjectName = value;
            }
        }
    }
}
