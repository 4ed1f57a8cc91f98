using Photon.Pun;
using UnityEngine;

namespace HeroGear;

/// <summary>
/// Webs what its holder aims at on Interact and reels it toward the muzzle until Interact is pressed
/// again.
/// </summary>
internal sealed class WebShooter : MonoBehaviour
{
    private const float Range = 30f;
    private const float PullSpeed = 6f;
    private const float Responsiveness = 10f;
    private const float HoldDistance = 1f;

    // Configure runs on the prefab template and the game spawns copies with Instantiate, which
    // copies only serialized fields.
    [SerializeField] private Transform muzzle;
    [SerializeField] private Material webMaterial;

    private PhysGrabObject grabObject;
    private PhotonView view;
    private LineRenderer web;
    private PhysGrabObject target;

    internal void Configure(Transform muzzle, Material webMaterial)
    {
        this.muzzle = muzzle;
        this.webMaterial = webMaterial;
    }

    private void Awake()
    {
        grabObject = GetComponent<PhysGrabObject>();
        view = GetComponent<PhotonView>();
        // The web gets a child of its own, so the item's renderers stay as they are.
        web = new GameObject("Web") { layer = gameObject.layer }.AddComponent<LineRenderer>();
        web.transform.SetParent(transform, false);
        web.sharedMaterial = webMaterial;
        web.widthMultiplier = 0.02f;
        web.positionCount = 2;
        web.enabled = false;
    }

    private void Update()
    {
        // Only the holder's own client reads the press; every client then learns the target.
        if (grabObject.grabbedLocal && SemiFunc.InputDown(InputKey.Interact)) SendTarget(target ? 0 : Aim());

        web.enabled = target;
        if (!target) return;
        web.SetPosition(0, muzzle.position);
        web.SetPosition(1, target.transform.position);
    }

    private void FixedUpdate()
    {
        // Physics belongs to the master client, and nobody reels in while the shooter is not held.
        if (!target || !SemiFunc.IsMasterClientOrSingleplayer() || grabObject.playerGrabbing.Count == 0) return;

        var offset = muzzle.position - target.transform.position;
        // The target eases toward a speed that grows with the holder's Strength upgrades, and stops
        // short of the muzzle instead of being flung through the holder.
        var speed = offset.magnitude > HoldDistance ? PullSpeed * grabObject.playerGrabbing[0].grabStrength : 0f;
        var body = target.rb;
        body.AddForce((offset.normalized * speed - body.velocity) * (body.mass * Responsiveness), ForceMode.Force);
    }

    /// <summary>
    /// Yields the ViewID of the grabbable object in the muzzle's line, or 0 when there is none.
    /// </summary>
    private int Aim()
    {
        if (!Physics.Raycast(muzzle.position, muzzle.forward, out var hit, Range)) return 0;

        var hitObject = hit.collider.GetComponentInParent<PhysGrabObject>();
        return hitObject && hitObject != grabObject ? hitObject.GetComponent<PhotonView>().ViewID : 0;
    }

    private void SendTarget(int viewID)
    {
        if (SemiFunc.IsMultiplayer()) view.RPC(nameof(SetTargetRPC), RpcTarget.All, viewID);
        else SetTargetRPC(viewID);
    }

    [PunRPC]
    private void SetTargetRPC(int viewID)
    {
        var targetView = viewID == 0 ? null : PhotonView.Find(viewID);
        target = targetView ? targetView.GetComponent<PhysGrabObject>() : null;
    }
}
