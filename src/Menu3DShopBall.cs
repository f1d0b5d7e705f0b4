/*
 * Serves as the shop's preview ball: it registers itself with ShopManager at Start, then lets the
 * shop set the texture and color of its material and of its LineRenderer trail.
 */
using UnityEngine;

public class Menu3DShopBall : MonoBehaviour {

    private LineRenderer lr;

    public void Awake()
    {
        lr = gameObject.GetComponent<LineRenderer>();
        
    }

    private void Start() {
        ShopManager.singleton.ball = this;
    }

    public void SetTrailTexture(Texture texture) {
        // Reading .material gives this renderer its own material instance, so the change does not
        // reach other objects that share the original material.
        lr.material.mainTexture = texture;
    }

    public void SetBallTexture(Texture texture) {
        this.gameObject.GetComponent<Renderer>().material.mainTexture = texture;
    }

    internal void SetBallColor(Color c) {
        gameObject.GetComponent<Renderer>().material.color = c;
    }

    internal void SetTrailColor(Color c) {
        lr.material.color = c;
    }
}
