// Stand-in for PUN's PhotonView, [PunRPC], PhotonTargets, PhotonMessageInfo and PhotonStream.
// RPCs run at once on this client, the room's only one, for the targets that include it; they call
// the [PunRPC] methods of that name on the view's object whose parameters take the arguments (a
// trailing PhotonMessageInfo is filled in), and log PUN's error where none does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Hosting;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        this.timestamp = timestamp;
        photonView = view;
    }
}

public class PhotonStream
{
    private readonly List<object> data;
    private int next;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        data = new List<object>(incomingData ?? new object[0]);
    }

    public bool isWriting { get; private set; }

    public void SendNext(object obj)
    {
        if (!isWriting)
        {
            Debug.LogError("Error: you cannot write/send to a stream that's in reading mode");
            return;
        }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (isWriting)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return data[next++];
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

    /// <summary>The actor that instantiated the view (viewID / 1000); 0 for a scene view.</summary>
    public int ownerId;
    internal int instantiationId;
    private int id;
    private bool awake;

    public int viewID
    {
        get { return id; }
        set
        {
            if (awake)
            {
                Unregister();
            }
            id = value;
            ownerId = value / 1000;
            if (awake && value != 0)
            {
                views[value] = this;
            }
        }
    }

    /// <summary>The owning player while it is in the room; null for a scene view.</summary>
    public PhotonPlayer owner
    {
        get { return ownerId != 0 && ownerId == PhotonNetwork.player.ID ? PhotonNetwork.player : null; }
    }

    /// <summary>Owned by this client, or a scene view (or one whose owner left) on the master client.</summary>
    public bool isMine
    {
        get { return owner != null || PhotonNetwork.isMasterClient; }
    }

    public static PhotonView Find(int viewID)
    {
        PhotonView view;
        views.TryGetValue(viewID, out view);
        return view;
    }

    // A scene view gets the next free scene id when it awakes, as the editor numbers them.
    private void Awake()
    {
        awake = true;
        viewID = id != 0 ? id : PhotonNetwork.AllocateViewID(0);
    }

    private void OnDestroy()
    {
        Unregister();
    }

    internal void Unregister()
    {
        PhotonView view;
        if (views.TryGetValue(id, out view) && ReferenceEquals(view, this))
        {
            views.Remove(id);
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.CanSend(methodName) || target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered
            || (target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient))
        {
            return;
        }
        // AllViaServer and AllBufferedViaServer run here at once rather than after the server's
        // round trip, and the buffered targets keep nothing on the server for players who join
        // later, unlike PUN.
        Execute(methodName, parameters ?? new object[0]);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (!PhotonNetwork.CanSend(methodName))
        {
            return;
        }
        if (targetPlayer == null)
        {
            Debug.LogError("RPC can't be sent to target PhotonPlayer being null! Did not send \"" + methodName + "\" call.");
        }
        else if (targetPlayer == PhotonNetwork.player)
        {
            Execute(methodName, parameters ?? new object[0]);
        }
    }

    private void Execute(string methodName, object[] args)
    {
        int found = 0;
        int receivers = 0;
        foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), false))
                {
                    continue;
                }
                found++;
                ParameterInfo[] ps = m.GetParameters();
                if (Messages.Fits(ps, args))
                {
                    receivers++;
                    Messages.Invoke(mb, m, args);
                }
                else if (ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo) && Messages.Fits(ps[..args.Length], args))
                {
                    receivers++;
                    object[] withInfo = new object[ps.Length];
                    args.CopyTo(withInfo, 0);
                    withInfo[args.Length] = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
                    Messages.Invoke(mb, m, withInfo);
                }
            }
        }
        if (receivers == 1)
        {
            return;
        }
        string types = string.Join(", ", Array.ConvertAll(args, a => a == null ? "null" : a.GetType().Name));
        if (found == 0)
        {
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + types);
        }
        else if (receivers == 0)
        {
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" that takes " + args.Length + " argument(s): " + types);
        }
        else
        {
            Debug.LogError("PhotonView with ID " + viewID + " has " + receivers + " methods \"" + methodName + "\" that takes " + args.Length + " argument(s): " + types + ". Should be just one?");
        }
    }
}
