using System;
using System.IO;
using System.IO.Compression;

namespace pellavel {

public static class Zip {

/// <summary>
/// Shared by every Decompress call, so Decompress must not run on two threads at once.
/// </summary>
static byte[] m_buffer = new byte[128 * 1024]; // Preallocate buffer.   

// Expects buffer 'decompressed' which is big enough.
// Returns 'true' on success, 'false' otherwise.
// (When function returns 'true', decompress data is in the 'decompressed' byte[]. Size of decompressed data: decompressedSize.)
public static bool DecompressInplace(byte[] data, byte[] decompressed, out int decompressedSize) {
    // Requiring decompressed to be at least as long as data is only a rough size check.
    decompressedSize = 0;
    if (data == null || data.Length == 0 || decompressed == null || decompressed.Length < data.Length) {
        return false;
    }

    MemoryStream ms = new MemoryStream(data);
    try {
        // leaveOpen is true, so the MemoryStream outlives the gzip stream.
        using (GZipStream gs = new GZipStream(ms, CompressionMode.Decompress, true)) {
            // A single Read may return less than the full decompressed data, so read until the
            // stream reports no more data or the buffer is full.
            int size;
            while (decompressedSize < decompressed.Length &&
                   (size = gs.Read(decompressed, decompressedSize, decompressed.Length - decompressedSize)) > 0) {
                decompressedSize += size;
            }
            return decompressedSize > 0;
        }
    } catch (Exception e) {
        LOG.Error("Zip: " + e.Message);
        return false;
    }
}

public static byte[] Decompress(byte[] data) {
    if (data == null || data.Length == 0) {
        return null;
    }

    MemoryStream ms = new MemoryStream(data);
    try {
        using (GZipStream gs = new GZipStream(ms, CompressionMode.Decompress, true)) {
            using (MemoryStream outms = new MemoryStream()) {
                int size;
                // Reads in chunks until the stream reports no more data.
                while ((size = gs.Read(m_buffer, 0, m_buffer.Length)) > 0) {
                    outms.Write(m_buffer, 0, size);
                }
                return outms.ToArray();
            }
        }
    } catch (Exception e) {
        LOG.Error("Zip: " + e.Message);
        return null;
    }
}

// Expects buffer 'compressed' which is big enough.
// Returns 'true' on success, 'false' otherwise.
// (When function returns 'true', compress data is in the 'compressed' byte[]. Size of compressed data: comressedSize.)
public static bool CompressInplace(byte[] data, byte[] compressed, out int compressedSize) {
    compressedSize = 0;
    if (data == null || data.Length == 0 || compressed == null || compressed.Length == 0) {
        return false;
    }

    try {
        // The MemoryStream has a fixed size, so output larger than compressed throws, and the
        // error is logged and false returned.
        using (MemoryStream ms = new MemoryStream(compressed)) {
            // The gzip stream must be disposed before reading Position, since disposing writes the
            // remaining data and footer.
            using (GZipStream gs = new GZipStream(ms, CompressionMode.Compress, true)) {
                gs.Write(data, 0, data.Length);
            }
            ms.Flush();
            compressedSize = (int)ms.Position;
            return compressedSize > 0;
        }
    } catch (Exception e) {
        LOG.Error("Zip: " + e.Message);
    }
    return false;
}

public static bool Compress(byte[] data, out byte[] compressed) {
    compressed = null;
    if (data == null || data.Length == 0) {
        return false;
    }

    try {
        using (MemoryStream ms = new MemoryStream()) {
            using (GZipStream gs = new GZipStream(ms, CompressionMode.Compress, true)) {
                gs.Write(data, 0, data.Length);
            }
            ms.Flush();
            // Read after the gzip stream is closed, so the output is a complete gzip stream.
            compressed = ms.ToArray();
            return compressed != null && compressed.Length > 0;
        }
    } catch (Exception e) {
        LOG.Error("Zip: " + e.Message);
    }
    return false;
}
} // class Zip

} // namespace pellavel
