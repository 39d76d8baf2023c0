using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace ValteVik.Windows.Settings;

/// <summary>
/// The cloud API key in Windows Credential Manager (a generic credential kept for the local
/// user). Saving an empty value deletes it. Failures other than "not found" throw Win32Exception.
/// </summary>
public sealed class WindowsCredentialValueStore(string target = "ValteVik/CloudApiKey") : ISecretValueStore
{
    /// <summary>
    /// Win32 values: CRED_TYPE_GENERIC, CRED_PERSIST_LOCAL_MACHINE and ERROR_NOT_FOUND. Only
    /// NotFound is treated as "no value".
    /// </summary>
    private const int GenericCredential = 1, PersistLocalMachine = 2, NotFound = 1168;

    /// <summary>
    /// This reads the whole credential, so a stored credential with an empty blob also counts as
    /// absent.
    /// </summary>
    public bool Exists() => Read().Length > 0;

    public string Read()
    {
        if (!CredReadW(target, GenericCredential, 0, out var handle))
        {
            var error = Marshal.GetLastWin32Error();
            return error == NotFound ? string.Empty : throw new Win32Exception(error);
        }
        try
        {
            var credential = Marshal.PtrToStructure<Credential>(handle);
            // The blob size is in bytes and the text is UTF-16, so a 40-byte blob gives 20
            // characters. An odd trailing byte is dropped.
            return credential.CredentialBlobSize == 0 ? string.Empty
                : Marshal.PtrToStringUni(credential.CredentialBlob, (int)credential.CredentialBlobSize / 2);
        }
        finally
        {
            // CredReadW allocates the buffer, so it must go back through CredFree after the string
            // has been copied out of it.
            CredFree(handle);
        }
    }

    public void Save(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            // Deleting a credential that is not there counts as success, so clearing the key twice
            // does not throw.
            if (!CredDeleteW(target, GenericCredential, 0) && Marshal.GetLastWin32Error() is var error and not NotFound)
                throw new Win32Exception(error);
            return;
        }
        var blob = Encoding.Unicode.GetBytes(value);
        var buffer = Marshal.AllocHGlobal(blob.Length);
        try
        {
            Marshal.Copy(blob, 0, buffer, blob.Length);
            var credential = new Credential
            {
                Type = GenericCredential,
                TargetName = target,
                CredentialBlobSize = (uint)blob.Length,
                CredentialBlob = buffer,
                Persist = PersistLocalMachine,
                UserName = Environment.UserName
            };
            if (!CredWriteW(ref credential, 0)) throw new Win32Exception(Marshal.GetLastWin32Error());
        }
        finally
        {
            // The unmanaged copy of the key is overwritten with zeros before it is freed, even
            // when CredWriteW fails.
            Marshal.Copy(new byte[blob.Length], 0, buffer, blob.Length);
            Marshal.FreeHGlobal(buffer);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct Credential
    {
        public uint Flags;
        public uint Type;
        public string TargetName;
        public string? Comment;
        public long LastWritten;
        public uint CredentialBlobSize;
        public nint CredentialBlob;
        public uint Persist;
        public uint AttributeCount;
        public nint Attributes;
        public string? TargetAlias;
        public string? UserName;
    }

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    private static extern bool CredReadW(string target, int type, int flags, out nint credential);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    private static extern bool CredWriteW(ref Credential credential, int flags);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    private static extern bool CredDeleteW(string target, int type, int flags);

    [DllImport("advapi32.dll", ExactSpelling = true)]
    private static extern void CredFree(nint buffer);
}
