/*
 * Opens a mailto link whose subject names appName.
 */
using UnityEngine;

public class SendEmailToSupport : MonoBehaviour {

    public string appName = "appName";

    public void SendEmail()
    {
        string email = "support@studio-mail.example";
        string subject = MyEscapeURL("Feedback on " + appName);
        string body = MyEscapeURL("");
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    string MyEscapeURL(string url)
    {
        // EscapeURL encodes spaces as '+'; e.g. "Feedback on X" ends as "Feedback%20on%20X"
        // instead.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
