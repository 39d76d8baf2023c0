/*
 * Keeps one record of type T as a single file under a root folder, serialized to JSON and passed
 * through caller-supplied protect and unprotect functions. Load and Save both run the caller's
 * validation, and each path check rejects reparse points and entries of the wrong kind. Save
 * writes a temporary file beside the target, then moves it into place.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace ValteVik.Windows.Integrations;

internal sealed class ProtectedConnectionStore<T> where T : class
{
    /// <summary>
    /// Load and Save reject a protected record that is empty or larger than this many bytes.
    /// </summary>
    const int MaximumBytes = 65_536;
    readonly string _root;
    readonly string _path;
    readonly string _fileName;
    readonly Func<byte[], byte[]> _protect;
    readonly Func<byte[], byte[]> _unprotect;
    readonly Action<T> _validate;

    public ProtectedConnectionStore(
        string root,
        string fileName,
        Func<byte[], byte[]> protect,
        Func<byte[], byte[]> unprotect,
        Action<T> validate)
    {
        _fileName = fileName;
        _protect = protect;
        _unprotect = unprotect;
        _validate = validate;
        _root = Path.GetFullPath(root);
        _path = Path.Combine(Path.GetFullPath(root), _fileName);
    }

    public T? Load()
    {
        // An absent folder or file gives null, while one of the wrong kind throws.
        if (!ValidateIfPresent(_root, directory: true) || !ValidateIfPresent(_path, directory: false))
            return null;
        using var stream = new FileStream(
            _path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read | FileShare.Delete);
        if (stream.Length is <= 0 or > MaximumBytes)
            throw new InvalidDataException("Invalid protected connection record size.");
        var protected_ = new byte[(int)stream.Length];
        stream.ReadExactly(protected_);
        // A byte past the expected length means the file grew after Length was read.
        if (stream.ReadByte() != -1)
            throw new InvalidDataException("The protected connection record changed.");
        var bytes = _unprotect(protected_);
        try
        {
            var value = JsonSerializer.Deserialize<T>(bytes) ??
                throw new InvalidDataException("The protected connection record is missing.");
            _validate(value);
            return value;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(bytes);
        }
    }

    public void Save(T value)
    {
        _validate(value);
        // A missing root is created, then checked again before any file is written.
        if (!ValidateIfPresent(_root, directory: true))
            Directory.CreateDirectory(_root);
        ValidateIfPresent(_root, directory: true);
        ValidateIfPresent(_path, directory: false);
        var bytes = JsonSerializer.SerializeToUtf8Bytes(value);
        byte[] protected_;
        try { protected_ = _protect(bytes); }
        finally { CryptographicOperations.ZeroMemory(bytes); }
        if (protected_.Length is <= 0 or > MaximumBytes)
            throw new InvalidDataException("Invalid protected connection record size.");
        // The random name under the same root keeps the final move within one folder.
        var temporary = Path.Combine(_root, $".{_fileName}-{Guid.NewGuid():N}.saving");
        try
        {
            using (var output = new FileStream(
                temporary,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                bufferSize: 8192,
                FileOptions.WriteThrough))
            {
                output.Write(protected_);
                output.Flush(flushToDisk: true);
            }
            // The checks are repeated because the folder or target could change during the write.
            ValidateIfPresent(_root, directory: true);
            ValidateIfPresent(_path, directory: false);
            File.Move(temporary, _path, overwrite: true);
        }
        finally { File.Delete(temporary); }
    }

    public void Remove()
    {
        if (ValidateIfPresent(_root, directory: true) &&
            ValidateIfPresent(_path, directory: false))
        {
            File.Delete(_path);
        }
    }

    /// <summary>
    /// Returns false for a missing path and true for an entry of the expected kind. A reparse
    /// point, or a folder where a file is expected or the reverse, throws.
    /// </summary>
    static bool ValidateIfPresent(string path, bool directory)
    {
        FileAttributes attributes;
        try { attributes = File.GetAttributes(path); }
        catch (IOException exception)
            when (exception is FileNotFoundException or DirectoryNotFoundException)
        {
            return false;
        }
        if (attributes.HasFlag(FileAttributes.ReparsePoint) ||
            attributes.HasFlag(FileAttributes.Directory) != directory)
        {
            throw new IOException(
                "Connection credentials require a regular local folder and file.");
        }
        return true;
    }
}
