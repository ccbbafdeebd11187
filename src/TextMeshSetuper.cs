/*
 * On Start, makes the TextMesh font material depth-test with LessEqual and take its shader's
 * render queue (-1).
 */
using UnityEngine;

public class TextMeshSetuper : MonoBehaviour {

	public void Start () {
		
		gameObject.GetComponent<TextMesh>().font.material.SetFloat("_ZTestMode", (float) UnityEngine.Rendering.CompareFunction.LessEqual);
		
		gameObject.GetComponent<TextMesh>().font.material.renderQueue = -1;
		
	}
	
}
