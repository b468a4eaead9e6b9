using UnityEngine;
using System.Collections;
using Ray = UnityEngine.Ray;

public class AttackAction
{
    /// <summary>
    /// The splatter is parented to tr and driven by target's coroutine, so stopping or destroying
    /// target leaves the object alive.
    /// </summary>
    public static void CreateBloodSplatter(Vector3 origin, MonoBehaviour target, Transform tr)
    {
        var splat = Object.Instantiate(Base.Assets.AssetManager.Instance.Load("Particles/Blood")) as GameObject;
        splat.transform.position = origin;
        splat.transform.parent = tr;

        target.StartCoroutine(RunSplatter(splat));
    }

    static IEnumerator RunSplatter(GameObject splat)
    {
        var effect = splat.GetComponent<ParticleSystem>();
        effect.Play(true);
        // Polls once per frame until the particles finish, then removes the object.
        while (effect.isPlaying)
            yield return null;
        Object.Destroy(splat);
    }
}
