/*
 * Keeps the best run's score, level, body, head and perk levels as JSON in PlayerPrefs, and
 * rebuilds that character under bodyParent so a camera can photograph it. MakeHighestSnapshot
 * loads or seeds the record and passes it to makeSnapshot or MakeSnapshot. MakeSnapshot spawns and
 * poses the body, then coroutines apply perks and drones, move the body to the snapshot layer and
 * render the camera. ProcessSnapshot copies the rendered image into a Texture2D for the display
 * renderers, and Share sends that texture with lastLevel. The static highestScore mirrors the
 * stored score for other code.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using EasyMobile;

public class HighScoreSnapshot : MonoBehaviour
{
    /// <summary>
    /// Mirrors the score in the saved record; stays 0 until MakeHighestSnapshot or SaveInfo sets
    /// it.
    /// </summary>
    public static int highestScore = 0;

    /// <summary>
    /// Serializable JSON shape of the saved record; perks are stored as an array of type and level
    /// pairs because JsonUtility cannot serialize a Dictionary.
    /// </summary>
    [System.Serializable]
    public class HighScoreInfo
    {
        [System.Serializable]
        public class PerkInfo
        {
            public PerkType type;
            public int level;
        }

        public int score;
        public int level;
        public string bodyId;
        public string headId;
        public PerkInfo[] perks;
    }

    [SerializeField]
    Camera camera;
    [SerializeField]
    MeshRenderer[] snapshotRenderers;
    [SerializeField]
    Image snapshotImage;
    [SerializeField]
    Transform bodyParent;
    [SerializeField]
    RenderTexture snapshotRenderTexture;
    [SerializeField]
    Text[] levelTexts;
    [SerializeField]
    GameObject drone1;
    [SerializeField]
    GameObject drone2;
    [SerializeField]
    GameObject drone3;
    [SerializeField]
    MenuMatchOverMP mmo;
    Texture2D snapshotTexture;
    static HighScoreSnapshot _instance = null;
    /// <summary>
    /// Level passed to the most recent MakeSnapshot, reused in the share message.
    /// </summary>
    int lastLevel;

    /// <summary>
    /// The latest Awake takes the static instance, and the object survives scene loads.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static HighScoreSnapshot Instance()
    {
        return _instance;
    }

    private void Start()
    {
        MakeHighestSnapshot();
    }

    /// <summary>
    /// Only a non-empty stored string that parses to an object is used; its score is published and
    /// the stored character is rendered. In every other case a zero-score record with the currently
    /// selected body and head is written, then rendered with no perks.
    /// </summary>
    public void MakeHighestSnapshot()
    {
        if (PlayerPrefs.HasKey("highScoreInfo"))
        {
            string hsInfoString = PlayerPrefs.GetString("highScoreInfo");
            if (!string.IsNullOrEmpty(hsInfoString))
            {
                HighScoreInfo hsInfo = JsonUtility.FromJson<HighScoreInfo>(hsInfoString);
                if (hsInfo != null)
                {
                    highestScore = hsInfo.score;
                    makeSnapshot(hsInfo.bodyId, hsInfo.headId, hsInfo.perks, hsInfo.level);
                    return;
                }
            }
        }
        
        HighScoreInfo info = new HighScoreInfo();
        info.score = 0;
        info.level = 0;
        info.bodyId = Body.SelectedBodyId();
        info.headId = Head.SelectedHeadId();
        info.perks = new HighScoreInfo.PerkInfo[0];
        string infoString = JsonUtility.ToJson(info);
        if (!string.IsNullOrEmpty(infoString))
        {
            PlayerPrefs.SetString("highScoreInfo", infoString);
        }
        // Null perks skip the perk coroutine and go straight to WaitThenTakeSnapshot.
        MakeSnapshot(info.bodyId, info.headId, null, info.level);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Overwrites the record with whatever it is given, without comparing against highestScore; a
    /// null perk dictionary is stored as an empty array.
    /// </summary>
    public void SaveInfo(int score, int level, string bodyId, string headId, Dictionary<PerkType, int> perks)
    {
        HighScoreInfo info = new HighScoreInfo();
        info.score = score;
        info.level = level;
        info.bodyId = bodyId;
        info.headId = headId;
        if (perks == null)
            info.perks = new HighScoreInfo.PerkInfo[0];
        else
        {
            info.perks = new HighScoreInfo.PerkInfo[perks.Count];
            int i = 0;
            foreach (KeyValuePair<PerkType,int> kvp in perks)
            {
                info.perks[i] = new HighScoreInfo.PerkInfo();
                info.perks[i].type = kvp.Key;
                info.perks[i].level = kvp.Value;
                i++;
            }
        }
        string infoString = JsonUtility.ToJson(info);
        if (!string.IsNullOrEmpty(infoString))
        {
            PlayerPrefs.SetString("highScoreInfo", infoString);
            // highestScore changes only when serialization produced a non-empty string.
            highestScore = info.score;
        }
    }

    /// <summary>
    /// Turns the stored perk array back into a dictionary; a repeated perk type makes
    /// Dictionary.Add throw. The dictionary it passes on is never null, so saved records always go
    /// through the perk coroutine, even with no perks.
    /// </summary>
    void makeSnapshot(string bodyId, string headId, HighScoreInfo.PerkInfo[] perks, int level)
    {
        Dictionary<PerkType, int> perkLevels = new Dictionary<PerkType, int>();
        if (perks != null)
        {
            foreach (HighScoreInfo.PerkInfo info in perks)
            {
                perkLevels.Add(info.type, info.level);
            }
        }

        MakeSnapshot(bodyId, headId, perkLevels, level);
    }

    public void MakeSnapshot(string bodyId, string headId, Dictionary<PerkType, int> perks, int level)
    {
        // Destroy is deferred until the end of the frame, so the old body still exists alongside
        // the new one during this frame.
        foreach (Transform child in bodyParent)
        {
            if(child != bodyParent)
                Destroy(child.gameObject);
        }
        // Drones start hidden and are turned back on only by WaitThenApplyPerks.
        lastLevel = level;
        drone1.SetActive(false);
        drone2.SetActive(false);
        drone3.SetActive(false);

        Body body = Body.Create(bodyId);
        body.GetComponentInChildren<Animator>().SetTrigger("Snapshot");
        // Maps levels 0 to 20 onto poses 0 to 5 and clamps beyond that range. Level 8 gives 0.4,
        // which lerps to 2.0 and pose 2. Level 16 gives pose 4, and level 25 clamps to pose 5.
        int pose = Mathf.RoundToInt(Mathf.Lerp(0, 5, Mathf.Clamp01(Mathf.InverseLerp(0, 20, level))));
        body.GetComponentInChildren<Animator>().SetInteger("Pose", pose);
        // Parenting the body and then resetting its local transform places it exactly at
        // bodyParent, wherever Create put it.
        body.transform.SetParent(bodyParent);
        body.transform.localScale = Vector3.one;
        body.transform.localPosition = Vector3.zero;
        body.transform.localRotation = Quaternion.identity;
        body.RigHead(headId);
        body.RigPerks();
        if (perks != null)
            StartCoroutine(WaitThenApplyPerks(body, perks, pose));
        else
            StartCoroutine(WaitThenTakeSnapshot(body));
    }

    /// <summary>
    /// Waits for the end of a frame before and after the layer change, so the body is on the
    /// snapshot layer before camera.Render runs.
    /// </summary>
    IEnumerator WaitThenTakeSnapshot(Body b)
    {
        yield return new WaitForEndOfFrame();
        Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("HighScoreSnapshot"));
        yield return new WaitForEndOfFrame();
        TakeSnapshot();
    }

    IEnumerator WaitThenApplyPerks(Body b, Dictionary<PerkType, int> perks, int pose)
    {
        yield return new WaitForEndOfFrame();
        // A drone level of 1 to 3 enables that many drone objects; any other value leaves them all
        // hidden, though ApplyPerk still runs.
        foreach(KeyValuePair<PerkType, int> kvp in perks)
        {
            b.ApplyPerk(kvp.Key, kvp.Value);
            if(kvp.Key == PerkType.PLAYER_DRONES)
            {
                switch (kvp.Value)
                {
                    case 1:
                        drone1.SetActive(true);
                        break;
                    case 2:
                        drone1.SetActive(true);
                        drone2.SetActive(true);
                        break;
                    case 3:
                        drone1.SetActive(true);
                        drone2.SetActive(true);
                        drone3.SetActive(true);
                        break;
                }
            }
        }
        // Poses 4 and 5, reached at level 16 and up, show the shooting head.
        if (pose >= 4)
            b.ShowShootingHead();
        StartCoroutine(WaitThenTakeSnapshot(b));
    }

    void TakeSnapshot()
    {
        camera.Render();
    }

    /// <summary>
    /// Reads back whatever the render texture currently holds, so TakeSnapshot must have rendered
    /// first. The previous Texture2D is destroyed before a new one is made, keeping a single live
    /// copy.
    /// </summary>
    public void ProcessSnapshot()
    {
        if (snapshotRenderTexture == null)
            return;
       
        if (snapshotTexture != null)
            Destroy(snapshotTexture);
        snapshotTexture = new Texture2D(snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.ARGB32, false);
        RenderTexture.active = snapshotRenderTexture;
        snapshotTexture.ReadPixels(new Rect(0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height), 0, 0, false);
        snapshotTexture.Apply();
        RenderTexture.active = null;

        // Every display renderer is enabled and shares the same texture instance.
        foreach(MeshRenderer r in snapshotRenderers)
        {
            r.gameObject.SetActive(true);
            r.material.mainTexture = snapshotTexture;
        }
        mmo.ShowPictureButton();
    }

    /// <summary>
    /// Does nothing until ProcessSnapshot has produced a texture; the message uses lastLevel.
    /// </summary>
    public void Share()
    {
        if (snapshotTexture == null)
            return;
        string GoogleUrl = "https://play.google.com/store/apps/details?id=com.garsarel.gunsio";
        MobileNativeShare.ShareTexture2D(snapshotTexture, "GunsioScreenShot", string.Format("I just reached Level {0} in Guns.io! Can you beat me? Join the fight! {1}", lastLevel, GoogleUrl), "Guns.io - Check it out!");
    }
}
