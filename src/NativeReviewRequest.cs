/*
 * Static store-review helpers in which only OpenReviewPage acts, opening a Google Play store page
 * built from the given id.
 */
using UnityEngine;

public class NativeReviewRequest {

    public static void RequestReview() {
    
    }

    public static float GetOsVersion() {
        return 10.1f;
    }

    public static void OpenReviewPage(string appleId, string googlePlayId) {
        Application.OpenURL("http://play.google.com/store/apps/details?id=" + googlePlayId);
    }

    public static bool UseNativeReviewRequest() {
        return false;
    }
}
