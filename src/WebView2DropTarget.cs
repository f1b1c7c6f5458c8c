/*
 * Receives OLE drag-and-drop calls for the content area and turns a dropped Markdown file into a
 * call to the callback given to the constructor. DragEnter and DragOver report a copy effect
 * without inspecting the data; the filtering happens in Drop, which reads the CF_HDROP file list
 * from global memory, takes only its first entry, and passes the path on when the extension is .md
 * or .markdown. A failure while reading the data ends the drop without opening anything.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace WinMdViewer
{
    // OLE drop target for the WebView2 content area: .md/.markdown files
    // dropped onto it are handed to a callback so they can be opened.
    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class WebView2DropTarget : IDropTarget
    {
        private const int DROPEFFECT_NONE = 0;
        private const int DROPEFFECT_COPY = 1;
        /// <summary>
        /// Standard Win32 clipboard format number for a dropped file list; MAX_PATH below sizes the
        /// buffer that DragQueryFile fills.
        /// </summary>
        private const short CF_HDROP = 15;
        private const int MAX_PATH = 260;
        /// <summary>
        /// Invoked only from Drop, with a non-null path whose extension matched.
        /// </summary>
        private readonly Action<string> _onFileDrop;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder lpszFile, uint cch);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        public WebView2DropTarget(Action<string> onFileDrop)
        {
            _onFileDrop = onFileDrop;
        }

        public void DragEnter(IDataObject pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            pdwEffect = DROPEFFECT_COPY;
        }

        public void DragOver(int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            pdwEffect = DROPEFFECT_COPY;
        }

        public void DragLeave()
        {
        }

        public void Drop(IDataObject pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            // The copy effect is reported even when nothing ends up opened, matching what
            // DragEnter and DragOver already showed.
            pdwEffect = DROPEFFECT_COPY;

            string path = GetFirstFilePath(pDataObj);
            if (path == null)
            {
                return;
            }

            // Lowercasing makes Notes.MD yield .md and match; a path with no extension yields an
            // empty string and is ignored.
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".md" || ext == ".markdown")
            {
                _onFileDrop(path);
            }
        }

        private static bool CanAcceptDrop(IDataObject dataObj)
        {
            var fmt = MakeCfHdropFormat();
            return dataObj.QueryGetData(ref fmt) == 0 /* S_OK */;
        }

        private static string GetFirstFilePath(IDataObject dataObj)
        {
            var fmt = MakeCfHdropFormat();
            try
            {
                // GetData throws a COMException when the source cannot supply CF_HDROP as an
                // HGLOBAL; the outer catch turns that into null.
                dataObj.GetData(ref fmt, out STGMEDIUM medium);
                if (medium.unionmember == IntPtr.Zero)
                {
                    return null;
                }

                try
                {
                    var sb = new StringBuilder(MAX_PATH);
                    // Index 0 selects the first file; the return value is the number of characters
                    // copied, so 0 means nothing was read.
                    uint len = DragQueryFile(medium.unionmember, 0 /* first file */, sb, MAX_PATH);
                    return len > 0 ? sb.ToString() : null;
                }
                finally
                {
                    // This runs in the finally block, so the medium is released whether or not the
                    // query succeeds. ReleaseStgMedium frees the HDROP, or, when the source keeps it
                    // and names a release owner, releases that owner instead.
                    ReleaseStgMedium(ref medium);
                }
            }
            catch
            {
                return null;
            }
        }

        private static FORMATETC MakeCfHdropFormat()
        {
            // An lindex of -1 asks for all of the data and a zero ptd for device-independent
            // content; CF_HDROP is delivered in global memory, hence TYMED_HGLOBAL.
            return new FORMATETC
            {
                cfFormat = CF_HDROP,
                ptd = IntPtr.Zero,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = -1,
                tymed = TYMED.TYMED_HGLOBAL
            };
        }
    }
}
