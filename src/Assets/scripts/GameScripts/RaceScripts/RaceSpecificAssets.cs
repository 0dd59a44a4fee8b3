using UnityEngine;

// A car's livery (the texture of its customizable meshes) and its race-only parts.
public class RaceSpecificAssets : MonoBehaviour {
	public MeshRenderer[] customizableMesh;
	public int customizableMeshIndex = 0;
	public Texture defaultTexture;
	public GameObject[] raceObjects;

	public int CarName;

	public Texture MainTexture {
		set {
			foreach (MeshRenderer mr in customizableMesh) {
				mr.materials[customizableMeshIndex].SetTexture ("_MainTex", value);
			}
		}
	}

	public void setDefaultTexture () {
		MainTexture = defaultTexture;
	}

	// the car shown outside a race: effects and colliders off
	public void DisableAll () {
		foreach (GameObject go in raceObjects) {
			go.SetActive (false);
		}
	}
}
