/*
 * Four seconds after start, plays the banner's open animation, then shows exDate, starts the close
 * animation and sets finished without waiting for the close to end.
 */
using System.Collections;
using UnityEngine;

public class EXTitleCard : TitleCard
{
    public RagePixelSprite banner;
    public string openAnim;
    public string closeAnim;
    public GameObject exDate;

    public override void Start()
    {
        StartCoroutine(PlayEX());
    }

    private IEnumerator PlayEX()
    {
        yield return new WaitForSeconds(4);
        banner.PlayNamedAnimation(openAnim);
        while (banner.isPlaying())
        {
            yield return new WaitForEndOfFrame();
        }
        exDate.SetActive(true);
        banner.PlayNamedAnimation(closeAnim);
        finished = true;
    }
}
