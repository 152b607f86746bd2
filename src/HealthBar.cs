/*
 * Floating health bar and name tag over a networked player. Each frame the bar turns to match the
 * camera's facing and fills by health over maxHealth. It starts or stops a blink animation as
 * health crosses 0.25. A polling coroutine fills in the name once the bar has a NetworkedPlayer
 * parent. IncreaseMaxHealth widens the bar and swaps its sprites for larger health pools.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HealthBar : Photon.PunBehaviour 
{
    private GameObject camera;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private CanvasGroup healthCanvasGroup;

    /// <summary>
    /// Bar width captured in Start. It is zero until then, so IncreaseMaxHealth gives a zero-width
    /// bar if called earlier.
    /// </summary>
    private float defaultWidth;

    [SerializeField]
    private Image healthBar;

    [SerializeField]
    private Image healthBarBackground;

    [SerializeField]
    private Text playerName;

    [SerializeField]
    private NetworkedPlayer networkedPlayer;

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Mirrors the animator's blink state so the bool is set only when it changes.
    /// </summary>
    private bool blinking = false;

    [SerializeField]
    private Sprite healthImg_4;
    [SerializeField]
    private Sprite healthBackground_4;

    [SerializeField]
    private Sprite healthImg_5;
    [SerializeField]
    private Sprite healthBackground_5;

    [SerializeField]
    private Sprite healthImg_6;
    [SerializeField]
    private Sprite healthBackground_6;

    [SerializeField]
    private Sprite healthImg_7;
    [SerializeField]
    private Sprite healthBackground_7;

    void Start()
    {
        camera = GameCamera.Instance().gameObject;
        defaultWidth = healthCanvasGroup.transform.localScale.x;

        StartCoroutine(SetNameTag());
    }

    public void LowHealthDing()
    {
        if (networkedPlayer != null)
        {
            // Plays only for the local human player who is alive with health below 0.25; AI
            // players are skipped. Volume falls from 0.4 at zero health to 0 at 0.18 and above, so
            // health 0.09 gives 0.2.
            if ((networkedPlayer as AIPlayer) == null && networkedPlayer.photonView.isMine && networkedPlayer.IsAlive() && networkedPlayer.health < 0.25f)
            {
                SoundManager.PlaySound2D(GameSound.Gameplay_LowHealthLoop, Mathf.Lerp(0.4f, 0.0f, Mathf.InverseLerp(0.0f, 0.18f, networkedPlayer.health))); // volume .4 to 0
            }
        }
    }

    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        // Fetches the name again when the master client changes.
        StartCoroutine(SetNameTag());
    }

	IEnumerator SetNameTag()
    {
        // Hack: wait until entity is set
        while (GetComponentInParent<NetworkedPlayer>() == null)
        {
            // Checks every three seconds until the bar sits under a NetworkedPlayer.
            yield return new WaitForSeconds(3.0f);
        }

        NetworkedPlayer player = GetComponentInParent<NetworkedPlayer>();
        if (player != null)
        {
            if (player is AIPlayer)
            {
                // AI players show their fakeName once one is set. Human players show their Photon
                // owner's name.
                while (string.IsNullOrEmpty(((AIPlayer)player).fakeName))
                {
                    yield return new WaitForSeconds(3.0f);
                }
                playerName.text = ((AIPlayer)player).fakeName;
            }
            else
            {
                playerName.text = player.photonView.owner.name;
            }
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        // The camera may not exist at Start, so it is looked up again until found. Without one the
        // frame is skipped.
        if (camera == null)
        {
            if (GameCamera.Instance() != null)
                camera = GameCamera.Instance().gameObject;
        }

        if (camera == null)
            return;

        // Facing the same way as the camera, rather than toward it, keeps the bar parallel to the
        // screen.
        transform.rotation = Quaternion.LookRotation(camera.transform.forward, Vector3.up);

        if (healthBar != null)
        {
            healthBar.fillAmount = networkedPlayer.health / networkedPlayer.maxHealth;
        }

        // Compares raw health, not the filled fraction.
        if (networkedPlayer.health <= 0.25f)
        {
            if (!blinking)
            {
                blinking = true;
                if (animator != null)
                {
                    animator.SetBool("blink", true);
                }
            }
        }
        else
        {
            if (blinking)
            {
                blinking = false;
                if (animator != null)
                {
                    animator.SetBool("blink", false);
                }
            }
        }

    }

    public void Hide()
    {
        canvasGroup.alpha = 0.0f;
    }

    public void Show()
    {
        canvasGroup.alpha = 1.0f;
    }

    public bool IsReady()
    {
        // True once the name text is non-empty, which SetNameTag provides.
        return !string.IsNullOrEmpty(playerName.text);
    }

    public void IncreaseMaxHealth(float maxHealth)
    {
        // Scales the width from defaultWidth, so 1.5 makes the bar half again as wide and picks
        // the _6 sprites. Only 1.0, 1.25, 1.5 and 1.75 change the sprites; any other value keeps
        // the current ones.
        healthCanvasGroup.transform.localScale = 
            new Vector3(defaultWidth * maxHealth, 
            healthCanvasGroup.transform.localScale.y, 
            healthCanvasGroup.transform.localScale.z);

        if (maxHealth == 1.0f)
        {
            healthBar.sprite = healthImg_4;
            healthBarBackground.sprite = healthBackground_4;
        }
        else if (maxHealth == 1.25f)
        {
            healthBar.sprite = healthImg_5;
            healthBarBackground.sprite = healthBackground_5;
        }
        else if (maxHealth == 1.5f)
        {
            healthBar.sprite = healthImg_6;
            healthBarBackground.sprite = healthBackground_6;
        }
        else if (maxHealth == 1.75f)
        {
            healthBar.sprite = healthImg_7;
            healthBarBackground.sprite = healthBackground_7;
        }
    }
}
