/*
 * Turns a replayed car into a ghost. Awake disables its ExternalObjectCollider child and builds a
 * transparent copy of every renderer material. Then every 0.2 seconds, while the race runs or has
 * ended, it shows the transparent copies when another car is close and the originals otherwise.
 * SetColor and LerpColor tint whatever materials are on the renderers at the time;
 * CarPositionPlayer uses them while the race is starting.
 */
using System.Collections.Generic;
using UnityEngine;


public class AsyncPlayerGhost : MonoBehaviour
{

    Car car;

    void Awake()
    {
        car = GetComponent<Car>();

        transform.FindChild("ExternalObjectCollider").gameObject.SetActive(false);

        Shader sha = Shader.Find("IP/Transparent Custom Diffuse");


        // Originals and copies are stored in flat lists in renderer-then-material order. The
        // interval callback walks them with one running index, so the renderers and their material
        // counts must not change after Awake.
        foreach (Renderer item in car.renderers)
        {
            Material[] mats = new Material[item.materials.Length];
            for (int i = 0; i < item.materials.Length; i++)
            {
                originalMaterial.Add(item.materials[i]);
                Material mat = new Material(item.materials[i]);
                mat.shader = sha;
                mat.color = transp;
                transpMaterial.Add(mat);
                mats[i] = mat;
            }
            item.materials = mats;
        }

        Utils.CallIntervalCoroutine(delegate (int num)
        {
            if (!SceneSingleton<RaceManager>.Instance.IsRaceRunning()
                    && SceneSingleton<RaceManager>.Instance.Status != RaceManager.gameStatus.ended)
                return;
            bool otherCarNear = false;
            foreach (Car c in SceneSingleton<RaceManager>.Instance.Cars)
                if (c.playerId != car.playerId)
                {
                    // Compares the squared distance with 5 times 10 squared, that is 500, so any
                    // car within about 22.4 units counts as near.
                    if ((c.transform.position - transform.position).sqrMagnitude < 5.0f*Mathf.Pow(10.0f, 2))
                        otherCarNear = true;
                }

            int i = 0;
            foreach (Renderer item in car.renderers)
            {
                Material[] mats = new Material[item.materials.Length];
                for (int j = 0; j < item.materials.Length; j++)
                {
                    mats[j] = otherCarNear ? transpMaterial[i] : originalMaterial[i];
                    i++;
                }
                item.materials = mats;
            }
        }, 0.2f, this);

    }

    /// <summary>
    /// White at half alpha. It is copied into every transparent material and is the target colour
    /// for LerpColor during the start.
    /// </summary>
    public Color transp = new Color(1.0f, 1.0f, 1.0f, 0.5f);

    List<Material> originalMaterial = new List<Material>();
    List<Material> transpMaterial = new List<Material>();

    public void SetColor(Color c)
    {
        foreach (Renderer item in car.renderers)
        {
            Material[] mats = new Material[item.materials.Length];

            for (int i = 0; i < item.materials.Length; i++)
            {
                mats[i] = item.materials[i];
                mats[i].color = c;
            }
            item.materials = mats;
        }
    }

    /// <summary>
    /// Moves each colour a Time.deltaTime fraction of the way toward c per call. Repeated per-frame
    /// calls approach c gradually rather than reaching it at a fixed time.
    /// </summary>
    public void LerpColor(Color c)
    {

        foreach (Renderer item in car.renderers)
        {
            Material[] mats = new Material[item.materials.Length];

            for (int i = 0; i < item.materials.Length; i++)
            {
                mats[i] = item.materials[i];
                mats[i].color = Color.Lerp(mats[i].color, c, Time.deltaTime);
            }
            item.materials = mats;
        }
    }
}
