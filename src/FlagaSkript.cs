using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// Skript nastaveny na prefab vlajky
public class FlagaSkript : MonoBehaviour {

	private Animator anim;

	public Transform[] polohaHracov;
	//vzdialenost do ktoreho sa rozhodne ci sa bude vlajka zdvihat
	public float prelomovaVzdialenost = 40f;

	public void Start() {
		//zistim kolko je hracov a najdem si ich polohu
		GameObject[] otherBallsGo = GameObject.FindGameObjectsWithTag("Player");
		if(otherBallsGo.Length == 0) {
			Debug.Log("nenasiel som ziadnych hracov a neviem kedy mam zdvihat flagu");
			return;
		}
		polohaHracov = new Transform[otherBallsGo.Length];
		for(int i = 0; i < otherBallsGo.Length; i++) {
			//nastav ziskanych hracov do pola s ich polohami
			polohaHracov[i] = otherBallsGo[i].GetComponent<PlayerSyncPosition>().ballTransform;
		}
		anim = gameObject.GetComponent<Animator>();
		StartCoroutine(KontrolujDialkuOnline());
	}

	/// coroutina ktora v interval sekundy kontroluje a nastavuje animaciu vlajky v zavistosti na polohe hraca
	public IEnumerator KontrolujDialkuOnline() {
		while(true) {
			bool hore = false;
			for(int i = 0; i < polohaHracov.Length; i++) {
				if(polohaHracov[i] == null) {
					continue;
				}
				if(polohaHracov[i].GetComponent<PlatformController>().GetDefaultParent().GetComponent<PlayerNetworkManager>().roundCompleted) {
					continue;
				}
				//vzdenost hraca od vlajky
				float distance = Vector3.Distance(polohaHracov[i].position, new Vector3(transform.position.x, 0, transform.position.z));
				if(distance < prelomovaVzdialenost) {
					hore = true;
					break;
				}
			}
			anim.SetBool("hore", hore);

			yield return new WaitForSeconds(0.1f);
		}
	}

}
