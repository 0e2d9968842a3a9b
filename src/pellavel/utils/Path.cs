/*
 * Joins two path segments with the given separator, returning the other segment alone when either
 * one is null or empty.
 */
namespace pellavel.utils {

public static class Path {
    public static string MakePath(string path, string subpath, char separator) {
        if (string.IsNullOrEmpty(path)) {
            return subpath;
        }

        if (string.IsNullOrEmpty(subpath)) {
            return path;
        }

        return path + separator + subpath;
    }
}

} // namespace pellavel
