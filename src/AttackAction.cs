using UnityEngine;
using System.Collections;
using Ray = UnityEngine.Ray;

public class AttackAction
{
    /// <summary>
    /// The splatter is parented to tr and driven by target's coroutine; the particle system also
    /// removes the object itself when it stops, so stopping target does not leave it alive.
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
        var main = effect.main;
        main.stopAction = ParticleSystemStopAction.Destroy;
        effect.Play(true);
        // Polls once per frame until the particles finish, then removes the object.
        while (effect != null && effect.isPlaying)
            yield return null;
        if (splat != null)
            Object.Destroy(splat);
    }
}
