using UnityEngine;

/// <summary>
/// skript na reprezentovanie jednej jabky/banana
/// pri kolizii s objektom pre lopticku - vybuchnu
/// </summary>
public class Ovocie : MonoBehaviour
{
    public UnityEngine.GameObject partiklac;
    public UnityEngine.GameObject zvuk;
    public  void OnTriggerEnter(Collider other)
    {
        // Only objects tagged "Ball" trigger the effects. The fruit itself is not removed here.
        if(!other.gameObject.tag.Equals("Ball"))
        {
            return;
        }
        if(partiklac != null)
        {
            Instantiate(partiklac, transform.position, transform.rotation);
        }
        // Both prefabs are optional. zvuk is spawned only while SoundMute.muted is false.
        if(zvuk != null && !SoundMute.muted)
        {
            Instantiate(zvuk, transform.position, transform.rotation);
        }
    }
}
