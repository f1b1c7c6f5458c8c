using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WinMdViewer
{
    // OLE's drop target interface, as ole32's RegisterDragDrop takes it; the methods stand in
    // their vtable order.
    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDropTarget
    {
        void DragEnter(IDataObject pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect);

        void DragOver(int grfKeyState, POINTL pt, ref int pdwEffect);

        void DragLeave();

        void Drop(IDataObject pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect);
    }

    // OLE's point in screen coordinates, handed to the drop target by value.
    [StructLayout(LayoutKind.Sequential)]
    internal struct POINTL
    {
        public int x;
        public int y;
    }
}
