/*
 * Plays the assigned Animation's default clip on request.
 */
using UnityEngine;

public class NextAnimation : MonoBehaviour {

	public Animation anim;

	public void PlayAnimation(){
		anim.Play();
	}

}
