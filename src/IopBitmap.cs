/*
 * Allocates a BGRA pixel buffer in a page-file-backed memory section and wraps that same section
 * in an InteropBitmap, so writes through RawData change what WPF displays. The changes appear only
 * after IoBitmap.Invalidate is called. Dispose or the finalizer unmaps the view and closes the
 * section handle once.
 */
using System;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Braveren.AppFramework.WPF
{
    public class IopBitmap : IDisposable
    {
        private InteropBitmap _IoBmp;
        private IntPtr _pRaw;
        private int _stride;
        private IntPtr _hFile;
        private bool _disposed = false;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr hHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean UnmapViewOfFile(IntPtr pBaseAddress);

        uint FILE_MAP_ALL_ACCESS = 0x000F001F;
        uint PAGE_READWRITE = 0x04;
        IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// The section holds width*height*4 bytes. Stride rounds each row's bits up to whole bytes,
        /// which at 32 bpp is width*4 (1200 for 300 px), so rows sit back to back.
        /// </summary>
        public IopBitmap(int pixelWidth, int pixelHeight)
        {
			uint si = (uint)(pixelWidth * pixelHeight);

            _hFile = CreateFileMapping(INVALID_HANDLE_VALUE, IntPtr.Zero, PAGE_READWRITE, 0, si * 4, null);
			_pRaw = MapViewOfFile(_hFile, FILE_MAP_ALL_ACCESS, 0, 0, si * 4);
			_stride = (pixelWidth * PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
            _IoBmp = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(_hFile, pixelWidth, pixelHeight, PixelFormats.Bgra32, _stride, 0);
        }

        ~IopBitmap()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unmaps the view before closing its section handle; _disposed makes later calls do
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (_pRaw != IntPtr.Zero)
                {
                    UnmapViewOfFile(_pRaw);
                    _pRaw = IntPtr.Zero;
                }
                if (_hFile != IntPtr.Zero)
                {
                    CloseHandle(_hFile);
                    _hFile = IntPtr.Zero;
                }
                _disposed = true;
            }
        }

        public InteropBitmap IoBitmap
        {
            get { return _IoBmp; }
        }

        public IntPtr RawData
        {
            get { return _pRaw; }
        }

        public int Stride
        {
            get { return _stride; }
        }
    }
}
