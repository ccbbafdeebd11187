/*
 * Plays swing, sand swing, collision, splash and hole sounds on every client from the local
 * player's object. Each public Play method acts only for the local player. A remote client sends a
 * Command so the server runs the matching ClientRpc. A host is already the server, so it calls the
 * ClientRpc directly. Each Rpc then checks the mute flag on its own machine and plays a random
 * clip from its array.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SoundManager : NetworkBehaviour {

	public AudioClip[] collisionHitSound;
	public AudioClip[] swingSound;
	public AudioClip[] sandSwingSound;
	public AudioClip[] holeHitSound;
	public AudioClip[] splashSound;
	public AudioSource audioSource;

	public void PlaySwingSound()
	{
		// Only the owning player's copy of this object can send Commands, so calls on other
		// players' copies return here.
		if (!isLocalPlayer)
			return;

		if(!isServer)
			CmdPlaySwingSound();
		else
			RpcPlaySwingSound();
	}

	public void PlaySandSwingSound()
	{
		if (!isLocalPlayer)
			return;
		
		if(!isServer)
			CmdPlaySandSwingSound();
		else
			RpcPlaySandSwingSound();
	}

	public void PlayCollisionSound()
	{
		if (!isLocalPlayer)
			return;
		
		if(!isServer)
			CmdPlayCollisionSound();
		else
			RpcPlayCollisionSound();
	}

	public void PlaySplashSound()
	{
		if (!isLocalPlayer)
			return;
		
		if(!isServer)
			CmdPlaySplashSound();
		else
			RpcPlaySplashSound();
	}

	public void PlayHoleSound()
	{
		if (!isLocalPlayer)
			return;
		
		if(!isServer)
			CmdPlayHoleSound();
		else
			RpcPlayHoleSound();
	}

	[Command]
	private void CmdPlayHoleSound()
	{
		RpcPlayHoleSound ();
	}

	[ClientRpc]
	private void RpcPlayHoleSound()
	{
		if (SoundMute.muted)
			return;

		// Random.Range with int arguments excludes the upper bound, so any index from 0 to
		// Length-1 can be picked.
		audioSource.PlayOneShot (holeHitSound [Random.Range (0, holeHitSound.Length)]);
	}

	[Command]
	private void CmdPlayCollisionSound()
	{
		RpcPlayCollisionSound ();
	}

	[Command]
	private void CmdPlaySplashSound()
	{
		RpcPlaySplashSound ();
	}

	[ClientRpc]
	private void RpcPlayCollisionSound()
	{
		if (SoundMute.muted)
			return;

		// The 0.2f volume scale plays collision hits quieter than the swing and hole sounds, which
		// play at full volume.
		audioSource.PlayOneShot (collisionHitSound[Random.Range(0, collisionHitSound.Length)], 0.2f);
	}

	[ClientRpc]
	private void RpcPlaySplashSound()
	{
		if (SoundMute.muted)
			return;

		audioSource.PlayOneShot (splashSound[Random.Range(0, splashSound.Length)], 0.4f);
	}

	[Command]
	private void CmdPlaySwingSound()
	{
		RpcPlaySwingSound ();
	}

	[ClientRpc]
	private void RpcPlaySwingSound()
	{
		if (SoundMute.muted)
			return;

		audioSource.PlayOneShot (swingSound[Random.Range(0, swingSound.Length)]);
	}

	[Command]
	private void CmdPlaySandSwingSound()
	{
		RpcPlaySandSwingSound ();
	}

	[ClientRpc]
	private void RpcPlaySandSwingSound()
	{
		if (SoundMute.muted)
			return;

		audioSource.PlayOneShot (sandSwingSound[Random.Range(0, sandSwingSound.Length)]);
	}
} 
