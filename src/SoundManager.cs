/*
 * Plays a randomly chosen swing, collision or hole clip on every client for the local player's
 * actions. A client that is not the server sends a Command, and the server answers with a
 * ClientRpc; a host calls the ClientRpc directly. Each client skips playback while SoundMute.muted
 * is set.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SoundManager : NetworkBehaviour {
    public AudioClip[] collisionHitSound;
    public AudioClip[] swingSound;
    public AudioClip[] holeHitSound;

    AudioSource audioSource;

	void Awake () {
        audioSource = GetComponentInChildren<AudioSource>();
	}

    public void PlaySwingSound()
    {
        // Only the owning player's copy of this object starts a sound, so one action produces one
        // broadcast rather than one per client.
        if (!isLocalPlayer)
            return;
        if (!isServer)
            CmdPlaySwingSound();
        else
            RpcPlaySwingSound();
    }

    public void PlayCollisionSound() {
        if (!isLocalPlayer)
            return;

        if (!isServer)
            CmdPlayCollisionSound();
        else
            RpcPlayCollisionSound();
    }

    public void PlayHoleSound() {
        if (!isLocalPlayer)
            return;

        if (!isServer)
            CmdPlayHoleSound();
        else
            RpcPlayHoleSound();
    }

    [Command]
    void CmdPlayHoleSound() {
        RpcPlayHoleSound();
    }

    [ClientRpc]
    void RpcPlayHoleSound() {
        if (SoundMute.muted) return;

        // Random.Range with int bounds excludes the upper bound, so with 3 clips the index is 0, 1
        // or 2.
        audioSource.PlayOneShot(holeHitSound[Random.Range(0, holeHitSound.Length)]);
    }

    [Command]
    void CmdPlayCollisionSound() {
        RpcPlayCollisionSound();
    }

    [ClientRpc]
    void RpcPlayCollisionSound()
    {
        if (SoundMute.muted) return;

        audioSource.PlayOneShot(collisionHitSound[Random.Range(0, collisionHitSound.Length)], 0.2f);
    }

    [Command]
    void CmdPlaySwingSound()
    {
        RpcPlaySwingSound();
    }

    [ClientRpc]
    void RpcPlaySwingSound() {
        if (SoundMute.muted) return;
        audioSource.PlayOneShot(swingSound[Random.Range(0, swingSound.Length)]);
    }
}
