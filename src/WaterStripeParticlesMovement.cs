/*
 * After a spawn message, slides a particle emitter from the local origin along x at speed units
 * per second, and stops emitting once it passes endX. Emission stays off from Awake until that
 * message.
 */
using UnityEngine;

public class WaterStripeParticlesMovement : MonoBehaviour 
{
    public float speed = 300.0f;
    public float endX = 300.0f;
    public MyTween.Ease ease = MyTween.Ease.linear;

    private ParticleSystem.EmissionModule _emission;

	// Use this for initialization
    void Awake()
    {
        // EmissionModule is a handle to the system, so toggling the cached copy affects the
        // particle system.
        _emission = this.GetComponent<ParticleSystem>().emission;
        _emission.enabled = false;
    }

    void OnSpawnMsg()
    {
        _emission.enabled = true;
        transform.localPosition = Vector3.zero;
    }

	// Update is called once per frame
	void Update () 
    {
        // endX's sign picks which side to test; with endX at 0 neither test holds and it keeps
        // moving.
        if ((endX > 0 && transform.localPosition.x > endX) || (endX < 0 && transform.localPosition.x < endX))
            _emission.enabled = false;
        else
        {
            transform.localPosition += new Vector3(speed * Time.deltaTime, 0);
        }
	}
}
