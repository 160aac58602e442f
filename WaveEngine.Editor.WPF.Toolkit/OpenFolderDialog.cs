using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace WaveEngine.Editor.Helpers;

/// <summary>
/// Provides access to Open folder dialog box.
/// </summary>
public class OpenFolderDialog : IDisposable
{
    // SIGDN_FILESYSPATH
    private const uint SigdnFileSysPath = 0x80058000;

    private Guid? dialogIdentifier;
    private NativeMethods.IFileDialog fileDialog;

    /// <summary>
    /// Gets or sets the initial folder to the displayed before the user browses to a new location.
    /// </summary>
    public string InitialFolder { get; set; }

    /// <summary>
    /// Gets or sets the default folder that will be returned if user press 'Cancel' button.
    /// </summary>
    public string DefaultFolder { get; set; }

    /// <summary>
    /// Gets the currently selected folder.
    /// </summary>
    public string Folder { get; private set; }

    public OpenFolderDialog()
        : this(null)
    {
    }

    public OpenFolderDialog(Guid? dialogIdentifier)
    {
        this.dialogIdentifier = dialogIdentifier;

        // The shell dialog is only created from major OS version 6 on; below that fileDialog stays
        // null, ShowDialog returns null and Dispose does nothing.
        if (Environment.OSVersion.Version.Major < 6)
        {
            return;
        }

        this.fileDialog = new NativeMethods.FileOpenDialogRCW() as NativeMethods.IFileDialog;
        this.fileDialog.GetOptions(out uint options);

        // FOS_PICKFOLDERS | FOS_FORCEFILESYSTEM | FOS_NOVALIDATE | FOS_NOTESTFILECREATE | FOS_DONTADDTORECENT
        options |= 0x00000020 | 0x00000040 | 0x00000100 | 0x00010000 | 0x02000000;

        this.fileDialog.SetOptions(options);

        // A client GUID makes the dialog keep its remembered state, such as the last folder, apart
        // from dialogs with other identifiers.
        if (this.dialogIdentifier.HasValue)
        {
            Guid clientGuid = this.dialogIdentifier.Value;
            this.fileDialog.SetClientGuid(ref clientGuid);
        }

        try
        {
            // Before Show, GetFolder reports the folder the dialog would open in, so a remembered
            // folder becomes InitialFolder. A failure is only traced.
            if (this.fileDialog.GetFolder(out NativeMethods.IShellItem psi) == 0 && psi.GetDisplayName(SigdnFileSysPath, out string path) == 0)
            {
                InitialFolder = path;
            }
        }
        catch (Exception e)
        {
            Trace.TraceInformation("Error retrieving path for current folder dialog: " + e);
        }

        // Falls back to Documents when no file-system path could be read.
        if (InitialFolder == null)
        {
            InitialFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <returns></returns>
    public bool? ShowDialog(IntPtr owner)
    {
        if (Environment.OSVersion.Version.Major >= 6)
        {
            return this.ShowVistaDialog(owner);
        }

        return null;
    }

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <returns></returns>
    public bool? ShowDialog(Window owner)
    {
        if (Environment.OSVersion.Version.Major >= 6)
        {
            var hwnd = new WindowInteropHelper(owner).Handle;
            return this.ShowVistaDialog(hwnd);
        }

        return null;
    }

    private bool? ShowVistaDialog(IntPtr owner)
    {
        NativeMethods.IShellItem item;
        // A path that cannot be parsed into a shell item is ignored, and the dialog keeps its own
        // starting folder.
        if (this.InitialFolder != null)
        {
            Guid guid = typeof(NativeMethods.IShellItem).GUID;
            if (NativeMethods.SHCreateItemFromParsingName(this.InitialFolder, IntPtr.Zero, ref guid, out item) == NativeMethods.S_OK)
            {
                this.fileDialog.SetFolder(item);
            }
        }

        if (this.DefaultFolder != null)
        {
            Guid guid = typeof(NativeMethods.IShellItem).GUID;
            if (NativeMethods.SHCreateItemFromParsingName(this.DefaultFolder, IntPtr.Zero, ref guid, out NativeMethods.IShellItem folder) == NativeMethods.S_OK)
            {
                this.fileDialog.SetDefaultFolder(folder);
            }
        }

        // Cancel or any failure returns false and leaves Folder at its previous value.
        if (this.fileDialog.Show(owner) == NativeMethods.S_OK)
        {
            if (this.fileDialog.GetResult(out NativeMethods.IShellItem psi) == NativeMethods.S_OK)
            {
                if (psi.GetDisplayName(SigdnFileSysPath, out string path) == NativeMethods.S_OK)
                {
                    // Only a non-null file-system path counts as a selection.
                    if (path != null)
                    {
                        this.Folder = path;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void Dispose()
    {
        if (Environment.OSVersion.Version.Major < 6)
        {
            return;
        }

        // ReleaseComObject releases the dialog: a COM interface declared for .NET cannot declare
        // IUnknown's Release itself.
        this.fileDialog.Close(NativeMethods.S_OK);
        Marshal.ReleaseComObject(this.fileDialog);
    }
}
