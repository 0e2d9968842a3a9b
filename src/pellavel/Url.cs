using UnityEngine;

namespace pellavel {

public class Url {
	public Url () {
	}

    public static string EscapeURL(string url)  {
        url = WWW.EscapeURL(url);
        return url.Replace("+", "%20");
    }

    public static void Open(string url) {
        Application.OpenURL(url);
    }

    /// <summary>
    /// appUrl is ignored; the web address is always opened.
    /// </summary>
    public static void OpenFacebookPage(string appUrl, string webUrl) {
        Open(webUrl);
    }
} // class Url

} // namespace pellavel
