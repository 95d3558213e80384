using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Common
{
    public class Util
    {
        /// <summary>
        /// Must match the native POINT layout (two 32-bit ints in order) for GetCursorPos to fill
        /// it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WindowsAPIPoint
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// The MapVirtualKeyEx function translates (maps) a virtual-key code into a scan
        /// code or character value, or translates a scan code into a virtual-key code.
        /// To specify a keyboard layout other than the current layout, use the MapVirtualKeyEx function.
        /// </summary>
        private enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x00, //uCode is a virtual-key code and is translated into a scan code. If it is a virtual-key code that does not distinguish between left- and right-hand keys, the left-hand scan code is returned. If there is no translation, the function returns 0.
            MAPVK_VSC_TO_VK = 0x01, //uCode is a scan code and is translated into a virtual-key code that does not distinguish between left- and right-hand keys. If there is no translation, the function returns 0.
            MAPVK_VK_TO_CHAR = 0x02, //uCode is a virtual-key code and is translated into an unshifted character value in the low-order word of the return value. Dead keys (diacritics) are indicated by setting the top bit of the return value. If there is no translation, the function returns 0.
            MAPVK_VSC_TO_VK_EX = 0x03, //uCode is a scan code and is translated into a virtual-key code that distinguishes between left- and right-hand keys. If there is no translation, the function returns 0.
        }

        [DllImport("kernel32", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string librayName);
        [DllImport("kernel32", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr nModule);

        [DllImport("user32.dll")]
        static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        [DllImport("user32.dll")]
        static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        private static extern int GetCursorPos(ref WindowsAPIPoint pt);

        /// <summary>
        /// Returns the character the key would type under the current keyboard state and layout, or
        /// '\0' for dead keys and keys without a character.
        /// </summary>
        public static char GetCharFromWpfKey(Key key)
        {
            char retChar = '\0';
            //get the current Windows API virtual-key code for this WPF key
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);

            //get the current keyboard state
            byte[] keyboardState = new byte[256];
            // The 256-byte state array is what makes ToUnicode honour Shift, Caps Lock and AltGr
            // for this key.
            GetKeyboardState(keyboardState);

            //map the virtual key to a scan code
            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);

            //we want to receive the output into this buffer
            StringBuilder stringBuilder = new StringBuilder(2);

            //lookup the unicode character presented by this virtual key
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                // A positive result is the number of characters written; only the first one is
                // returned, so a two-character result loses its second character.
                default:
                    {
                        retChar = stringBuilder[0];
                    } break;
                case -1:
                    {
                        // dead key
                    } break;
                case 0:
                    {
                        // no char
                    } break;
            }

            return retChar;
        }

        /// <summary>
        /// Lays out the element at the target size and renders it at 96 DPI, so one pixel equals
        /// one device-independent unit; e.g. 64 x 64 gives a 64 x 64 bitmap.
        /// </summary>
        public static System.Windows.Media.ImageSource createImageSourceFromFrameworkElement(int targetWidth, int targetHeight, FrameworkElement element)
        {
            element.Measure(new System.Windows.Size(targetWidth, targetHeight));
            element.Arrange(new System.Windows.Rect(0, 0, targetWidth, targetHeight));
            element.UpdateLayout();
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(targetWidth, targetHeight, 96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(element);
            return renderTargetBitmap;
        }

        /// <summary>
        /// Tests whether the named DLL can be loaded right now; the module is freed at once, so
        /// nothing stays loaded.
        /// </summary>
        public static bool canDllBeLinked(string librayName)
        {
            IntPtr nModule = LoadLibrary(librayName);
            bool bCanBeLinked = (nModule != IntPtr.Zero);
            FreeLibrary(nModule);
            return bCanBeLinked;
        }

        /// <summary>
        /// Returns null when the icon cannot be loaded or has no width, height or stride; the pixel
        /// buffer is assumed to be Bgra32 with the given stride.
        /// </summary>
        public static BitmapSource LoadIcon(Peru.Uri iconUri, System.Drawing.Size size)
        {
            using (Peru.PeruImageObject peruImage = Peru.PeruImageObject.LoadIcon(iconUri, size))
            {
                if (peruImage == null)
                {
                    return null;
                }
                int nWidth = peruImage.GetWidth();
                int nHeight = peruImage.GetHeight();
                if ((nWidth == 0) || (nHeight == 0))
                {
                    return null;
                }
                int nStride = peruImage.GetStride();
                if (nStride < 1)
                {
                    return null;
                }
                WriteableBitmap wbitmap = new WriteableBitmap(nWidth, nHeight, 96, 96, PixelFormats.Bgra32, null);
                wbitmap.Lock();
                IntPtr iconBuffer = peruImage.GetBuffer();
                // Copies stride * height bytes, e.g. stride 128 and height 32 give 4096 bytes; the
                // buffer must be copied before the using block disposes the image.
                wbitmap.WritePixels(new System.Windows.Int32Rect(0, 0, nWidth, nHeight), iconBuffer, nStride * nHeight, nStride);
                wbitmap.Unlock();
                return wbitmap;
            }
        }

        /// <summary>
        /// Kills every other process whose name is a prefix of the given name, so "app" also
        /// matches a process named "a"; the current process is always skipped.
        /// </summary>
        public static void FindAndKillProcess(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (((clsProcess.Id != Process.GetCurrentProcess().Id)) && (name.StartsWith(clsProcess.ProcessName)))
                {
                    clsProcess.Kill();
                }
            }
        }

        public static Peru.Uri GetPathFromUri(Peru.Uri uri)
        {
            return uri.ParentFolderURI;
        }

        /// <summary>
        /// Falls back to the Uri's own Filename when native path conversion throws.
        /// </summary>
        public static string GetFilenameFromUriWithoutQuotes(Peru.Uri uri)
        {
            try
            {
                string path = Peru.Pathes.UriToNativePath(uri);
                int lastDelimiter = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                if (lastDelimiter < 0)
                {
                    return path;
                }

                return path.Substring(lastDelimiter + 1);

            }
            catch (System.Exception)
            {
                return GetFilenameFromUri(uri);
            }
        }

        public static string GetFilenameFromUri(Peru.Uri uri)
        {
            return uri.Filename;
        }

        /// <summary>
        /// Screen coordinates in physical pixels, not scaled for DPI.
        /// </summary>
        public static System.Windows.Point MousePosition
        {
            get
            {
                var w32Mouse = new WindowsAPIPoint();
                GetCursorPos(ref w32Mouse);

                return new System.Windows.Point(w32Mouse.X, w32Mouse.Y);
            }
        }

        /// <summary>
        /// Depth-first search returning the first visual of type T below the parent, or default(T)
        /// when there is none.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Takes the first child of the first ItemsPresenter found; this needs the template to be
        /// applied, otherwise no presenter is found.
        /// </summary>
        public static System.Windows.Controls.Panel GetItemsControlPanel(DependencyObject itemsControl)
        {
            return VisualTreeHelper.GetChild(GetVisualChild<System.Windows.Controls.ItemsPresenter>(itemsControl), 0) as System.Windows.Controls.Panel;
        }
    }
}
