/*
 * Wraps one renderer with two copies of its material: an untouched original and a semi-transparent
 * copy set up for alpha blending. The original can later be restored on the renderer with opaque
 * blend settings.
 */
using UnityEngine;

public class FadedObjekt {
	public int instanceId;
	public Renderer renderObjektu;
	public Material povodnymaterial;
	public Material priehladnyMaterial;
	
	public FadedObjekt(int instanceId, Renderer renderObjektu) {
		this.instanceId = instanceId;
		this.renderObjektu = renderObjektu;
		// Copies the renderer's current material, so edits to the transparent copy leave the
		// original's settings intact.
		povodnymaterial = new Material(renderObjektu.material);	
		priehladnyMaterial = Object.Instantiate(povodnymaterial);
		// White with alpha 0.3 shows the object at 30% opacity once alpha blending is on.
		priehladnyMaterial.color = new Color(1,1,1,0.3f);
		
		priehladnyMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
		priehladnyMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		priehladnyMaterial.SetInt("_ZWrite", 0);
		priehladnyMaterial.DisableKeyword("_ALPHATEST_ON");
		priehladnyMaterial.EnableKeyword("_ALPHABLEND_ON");
		priehladnyMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
		// The transparent queue draws it after opaque geometry, which matters because depth
		// writing is off.
		priehladnyMaterial.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
	}	
	public void ResetnutieShaderu() {
		povodnymaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
		povodnymaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero); 
		povodnymaterial.SetInt("_ZWrite", 1);
		povodnymaterial.DisableKeyword("_ALPHATEST_ON");
		povodnymaterial.DisableKeyword("_ALPHABLEND_ON");
		povodnymaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
		// The value -1 makes the material use its shader's default render queue.
		povodnymaterial.renderQueue = -1;
		// The renderer may already be destroyed, and then only the material is reset.
		if(renderObjektu != null) {
			renderObjektu.material = povodnymaterial;	
		}
	}
}
