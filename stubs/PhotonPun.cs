// Stand-in for Photon PUN: one client in this process. RPCs are recorded for the host to read and
// run here when this client is among their targets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun;

public enum RpcTarget { All, Others }

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute { }

public static class PhotonNetwork
{
    public static bool InRoom, IsMasterClient;
}

public sealed class PhotonView : MonoBehaviour
{
    private static readonly List<PhotonView> views = new();
    public static readonly List<(PhotonView View, string Method, RpcTarget Target, object[] Parameters)> Sent = new();
    public List<Component> ObservedComponents = new();

    public int ViewID { get; private set; }

    private void Awake()
    {
        views.Add(this);
        // Views here are numbered 1, 2, 3 in Awake order, whereas PUN allocates ViewIDs through
        // its network layer.
        ViewID = views.Count;
    }

    public static PhotonView Find(int viewID) => views.FirstOrDefault(view => view && view.ViewID == viewID);

    public void RPC(string methodName, RpcTarget target, params object[] parameters)
    {
        Sent.Add((this, methodName, target, parameters));
        if (target == RpcTarget.Others) return;
        foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToArray())
        {
            var method = script.GetType().GetMethod(methodName, Members);
            if (method != null && method.IsDefined(typeof(PunRPC))) method.Invoke(script, parameters);
        }
    }
}
