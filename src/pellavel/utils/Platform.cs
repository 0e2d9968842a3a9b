/*
 * Detects once, in the static constructor, whether the player runs on iPhone or Android and
 * exposes the result as flags; on any other platform both flags stay false.
 */
using UnityEngine;

namespace pellavel.utils {

public static class Platform {
    static bool m_ios;
    static bool m_android;

    static Platform() {
        switch (Application.platform) {
        case RuntimePlatform.IPhonePlayer:  m_ios = true;       break;
        case RuntimePlatform.Android:       m_android = true;   break;
        }
    }

    public static bool ios      { get { return m_ios; } }
    public static bool android  { get { return m_android; } }

    public static string name {
        get {
            return "win";
        }
    }
}

} // namespace pellavel
