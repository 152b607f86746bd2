using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PromoButton : MonoBehaviour
{
    public GameObject objectToTexture;
    public GameObject widgetUI;

    [System.Serializable]
    public class Promo
    {
        public PromoSpecification[] promoSpecifications;
    }

    [System.Serializable]
    public class PromoSpecification
    {
        public int appId;
        public int platformId;
        public PromoItem[] promoItems;

        [System.Serializable]
        public class PromoItem
        {
            public string productPageUrl;
            public string productThumbnailUrl;
        }
    }

    private bool incomplete;
    public string textureQueryUrl = "http://www.promo-host.example/crossPromo/icon_GAMENAME.png";
    public string destinationQueryUrl_and = "http://www.promo-host.example/crossPromo/url_GAMENAME_and.txt";
    public string destinationQueryUrl_ios = "http://www.promo-host.example/crossPromo/url_GAMENAME_ios.txt"; 

    private string destinationUrl = string.Empty;

    private void Start()
    {
        if (!PlayerPrefs.HasKey("numSessions"))
        {
            PlayerPrefs.SetInt("numSessions", 1);
        }
        else
        {
            PlayerPrefs.SetInt("numSessions", PlayerPrefs.GetInt("numSessions") + 1);
        }


        if (!PlayerPrefs.HasKey("promoLink"))
        {
            PlayerPrefs.SetString("promoLink", string.Empty);
        }

        if (!PlayerPrefs.HasKey("promoPressed"))
        {
            PlayerPrefs.SetInt("promoPressed", 0);
        }

        if (objectToTexture == null || PlayerPrefs.GetInt("numSessions") <= 1 || PlayerPrefs.GetInt("noAds", 0) == 1)
        {
            // No texture, or not a new session. Don't bother downloading anything. And no internets.           
            Destroy(this.gameObject);          
            return;
        }

        DontDestroyOnLoad(this.gameObject);

        // Hide and destroy if not present.
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = false;
        }

        incomplete = true;
        StartCoroutine(FetchInfo());
        StartCoroutine(DestroyIfIncomplete(2));
    }

    private IEnumerator DestroyIfIncomplete(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        // If not complete, give up! No ads!
        if(incomplete)
        {
            Destroy(this.gameObject);
        }
    }

    private IEnumerator FetchInfo()
    {
        string destUrl = Application.platform == RuntimePlatform.IPhonePlayer ? destinationQueryUrl_ios : destinationQueryUrl_and;

        WWW wwwTexture = new WWW(textureQueryUrl);
        yield return wwwTexture;

        if (wwwTexture.error == null || wwwTexture.error == string.Empty)
        {
            if (wwwTexture.texture != null)
            {
                objectToTexture.GetComponent<Renderer>().material.mainTexture = wwwTexture.texture;
                // Texture is valid! We should keep going from here with the destination retrieval...
                incomplete = false;

                WWW wwwDestination = new WWW(destUrl);
                yield return wwwDestination;

                if (wwwDestination.error == null || wwwDestination.error == string.Empty)
                {                    
                    if (wwwDestination.text != string.Empty)
                    {
                        // Hey, there's a valid destination. We'll accept it!
                        destinationUrl = wwwDestination.text;

                        // Did we already press this last time?
                        if (PlayerPrefs.GetString("promoLink") != destinationUrl)
                        {
                            PlayerPrefs.SetString("promoLink", destinationUrl);
                            // New link, so reset the pressed flag.
                            PlayerPrefs.SetInt("promoPressed", 0);
                        }
                        else if (PlayerPrefs.GetInt("promoPressed") == 1)
                        {
                            Destroy(this.gameObject);
                            yield break;
                        }

                        // Ok, enable the renderer, too
                        foreach (Renderer r in GetComponentsInChildren<Renderer>())
                        {
                            r.enabled = true;
                        }

                        // And enable the text.
                        widgetUI.SetActive(true);
                    }
                    else
                    {
                        // Opps, no destination? Get rid of it then
                        Destroy(this.gameObject);
                    }
                }
                else
                {
                    // Opps, no destination? Get rid of it then
                    Destroy(this.gameObject);
                }               
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
        else
        {
            // The only expected error case is that there just isn't a available
            // update to promote - In this case we won't have any promo picture to
            // show so the promo simply won't appear in game.
            Destroy(this.gameObject);
        }
    }

    public void OnClick()
    {
        if(destinationUrl == string.Empty) { return; }
        Application.OpenURL(destinationUrl);
        PlayerPrefs.SetInt("promoPressed", 1);
        Destroy(this.gameObject);
    }

    public void OnKill()
    {
        Destroy(this.gameObject);
    }
}
