using System.Collections;
using UnityEngine;

/// <summary>
/// The card shown between acts: plays its animation, then says it is finished
/// </summary>
public class TitleCard : MonoBehaviour
{
    public AudioClip clip;
    public float clipDelay;

    protected bool finished = false;

    public bool Finished
    {
        get { return finished; }
    }

    public virtual void Start()
    {
        StartCoroutine(PlayCard());
    }

    private IEnumerator PlayCard()
    {
        RagePixelSprite card = GetComponent<RagePixelSprite>();
        if (card != null)
        {
            card.PlayNamedAnimation("start");
            while (card.isPlaying())
            {
                yield return new WaitForEndOfFrame();
            }
        }
        finished = true;
    }
}
