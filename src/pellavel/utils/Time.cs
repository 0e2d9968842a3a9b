/*
 * Gives the current UTC time as whole seconds since the Unix epoch, truncated to an int.
 */
using System;

namespace pellavel.utils {

public static class Time {
    readonly static DateTime unixStartTime = new DateTime(1970, 1, 1);

    public static int unixTime {
        get { return (int)DateTime.UtcNow.Subtract(unixStartTime).TotalSeconds; }
    }
}

} // namespace pellavel
