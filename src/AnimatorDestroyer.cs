/*
 * At start, removes this object's Animator when RoundManager.singleton is null, so the Animator
 * stays only where that singleton exists.
 */
using UnityEngine;

public class AnimatorDestroyer : MonoBehaviour {

	void Start () {

        if(RoundManager.singleton == null)
        {
            Debug.LogWarning("Nie som na serveri, takze sa nejazdi po ceste. Vsetko zabezpeci server, nicim animator");
            Destroy(this.GetComponent<Animator>());
            return;
        }

	}
	
}
