// Stand-in for the data object that Windows hands a drop target when files are dropped: it
// holds the paths as CF_HDROP, a DROPFILES block in global memory, which ReleaseStgMedium frees.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Microsoft.Web.WebView2.WinForms
{
    internal sealed class FileDropDataObject : IDataObject
    {
        private const short CF_HDROP = 15;
        private const int DV_E_FORMATETC = unchecked((int)0x80040064);
        // DROPFILES: pFiles, pt.x, pt.y, fNC, fWide; the paths follow it.
        private const int DROPFILES_SIZE = 20;
        private readonly string[] _paths;

        public FileDropDataObject(string[] paths)
        {
            _paths = paths;
        }

        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            if (format.cfFormat != CF_HDROP || (format.tymed & TYMED.TYMED_HGLOBAL) == 0)
            {
                throw new COMException("Only CF_HDROP in global memory is held.", DV_E_FORMATETC);
            }
            // Each path in UTF-16 ends in a NUL, and one more NUL ends the list.
            byte[] files = Encoding.Unicode.GetBytes(string.Join("\0", _paths) + "\0\0");
            IntPtr block = Marshal.AllocHGlobal(DROPFILES_SIZE + files.Length);
            Marshal.WriteInt32(block, 0, DROPFILES_SIZE);
            Marshal.WriteInt64(block, 4, 0);
            Marshal.WriteInt32(block, 12, 0);
            Marshal.WriteInt32(block, 16, 1 /* fWide */);
            Marshal.Copy(files, 0, block + DROPFILES_SIZE, files.Length);
            medium = new STGMEDIUM { tymed = TYMED.TYMED_HGLOBAL, unionmember = block };
        }

        public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium) => throw new NotImplementedException();

        public int QueryGetData(ref FORMATETC format) => throw new NotImplementedException();

        public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut) => throw new NotImplementedException();

        public void SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release) => throw new NotImplementedException();

        public IEnumFORMATETC EnumFormatEtc(DATADIR direction) => throw new NotImplementedException();

        public int DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection) => throw new NotImplementedException();

        public void DUnadvise(int connection) => throw new NotImplementedException();

        public int EnumDAdvise(out IEnumSTATDATA enumAdvise) => throw new NotImplementedException();
    }
}
