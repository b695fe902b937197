using System.Collections;
using UnityEngine;

/// <summary>
/// Sits on the main camera. Shake moves the camera about its place for the given seconds, then
/// puts it back.
/// </summary>
public class CameraShake : Singleton<CameraShake>
{
    [SerializeField]
    private float magnitude = 0.2f;

    public void Shake(float duration)
    {
        StartCoroutine(ShakeCamera(duration));
    }

    IEnumerator ShakeCamera(float duration)
    {
        Vector3 originalPos = transform.localPosition;
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            transform.localPosition = originalPos + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)) * magnitude;
            yield return null;
        }
        transform.localPosition = originalPos;
    }
}
