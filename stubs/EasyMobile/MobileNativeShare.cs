// Stand-in for EasyMobile.MobileNativeShare: no share sheet here, so it prints what would be shared.
using System;
using UnityEngine;

namespace EasyMobile
{
    public static class MobileNativeShare
    {
        public static void ShareTexture2D(Texture2D texture, string filename, string message, string subject)
        {
            Debug.Log(string.Format("Share: image {0}.png, subject \"{1}\", message \"{2}\"", filename, subject, message));
        }
    }
}
