/*
 * Wraps a raw window handle as an IWin32Window, so Windows Forms APIs that take an owner window
 * can accept it.
 */
using System;
using System.Windows.Forms;

namespace DuplicateFinder.Extension
{
    public class OldWindow : IWin32Window
    {
        private IntPtr _handle;

        public OldWindow(IntPtr handle)
        {
            _handle = handle;
        }

        #region IWin32Window Members

        /// <summary>
        /// The interface is implemented explicitly, so Handle can be read only through an
        /// IWin32Window reference.
        /// </summary>
        IntPtr IWin32Window.Handle
        {
            get { return _handle; }
        }

        #endregion
    }
}
