using System;
using System.Runtime.InteropServices;

namespace WaveEngine.Editor.Helpers
{
    /// <summary>
    /// The shell's file dialog, as <see cref="OpenFolderDialog"/> uses it (Windows only).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// HRESULT for success; any other value from a PreserveSig call means failure or cancel.
        /// </summary>
        public const int S_OK = 0;

        /// <summary>
        /// PreserveSig hands back the HRESULT instead of throwing, and the callers compare it with
        /// S_OK.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        public static extern int SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string pszPath, IntPtr pbc, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItem ppv);

        /// <summary>
        /// The shell's FileOpenDialog class.
        /// </summary>
        [ComImport]
        [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        [ClassInterface(ClassInterfaceType.None)]
        public class FileOpenDialogRCW
        {
        }

        /// <summary>
        /// IFileDialog, in vtable order (IModalWindow's Show first) up to the last method called.
        /// </summary>
        [ComImport]
        [Guid("42f85136-db7e-439c-85f1-e4075d135fc8")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IFileDialog
        {
            /// <summary>
            /// Show returns a failing HRESULT on cancel; PreserveSig keeps that from becoming an
            /// exception.
            /// </summary>
            [PreserveSig]
            int Show(IntPtr parent);

            /// <summary>
            /// Declaration order fixes the vtable slots: removing or reordering an entry makes
            /// calls land on the wrong method. Methods without PreserveSig throw COMException on a
            /// failing HRESULT.
            /// </summary>
            void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);

            void SetFileTypeIndex(uint iFileType);

            void GetFileTypeIndex(out uint piFileType);

            void Advise(IntPtr pfde, out uint pdwCookie);

            void Unadvise(uint dwCookie);

            void SetOptions(uint fos);

            void GetOptions(out uint pfos);

            void SetDefaultFolder(IShellItem psi);

            void SetFolder(IShellItem psi);

            /// <summary>
            /// Checked by its caller instead of throwing, so an unknown folder is not an error.
            /// </summary>
            [PreserveSig]
            int GetFolder(out IShellItem ppsi);

            void GetCurrentSelection(out IShellItem ppsi);

            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);

            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);

            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);

            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

            /// <summary>
            /// PreserveSig lets ShowVistaDialog treat a missing result as no selection.
            /// </summary>
            [PreserveSig]
            int GetResult(out IShellItem ppsi);

            void AddPlace(IShellItem psi, int fdap);

            void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

            /// <summary>
            /// The int is marshalled as an HRESULT for the dialog to return from Show.
            /// </summary>
            void Close([MarshalAs(UnmanagedType.Error)] int hr);

            void SetClientGuid(ref Guid guid);
        }

        /// <summary>
        /// IShellItem, in vtable order up to GetDisplayName.
        /// </summary>
        [ComImport]
        [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellItem
        {
            /// <summary>
            /// Declared only to hold its slot, so GetDisplayName lands on the right entry.
            /// </summary>
            void BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);

            void GetParent(out IShellItem ppsi);

            /// <summary>
            /// The out string is allocated by the shell and freed by the marshaler after copying.
            /// </summary>
            [PreserveSig]
            int GetDisplayName(uint sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
        }
    }
}
