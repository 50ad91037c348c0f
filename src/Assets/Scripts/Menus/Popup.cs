using UnityEngine;

/// <summary>
/// A menu that closes when its pointed at. Auto destroys itself after the pop.
/// </summary>
public class Popup : Menu
{
    public bool destroyOnPop;

    private float creationTime = -1f;

    protected override int InputFlags()
    {

        //We don't need pointer states or do we, should the dialog close or should it just set
        return (int)(InputFlag.SELECT | InputFlag.TAP | InputFlag.BACK | InputFlag.BACK_NO_KB);

    }

    public override void Awake() {
        creationTime = Time.time;
        base.Awake();
    }


    public override void HandleInput(InputEvent inputEvent)
    {
        if (!Enabled) return;

        // A select or tap within one second of Awake is ignored, so the popup cannot close in its
        // first second.
        if ((Time.time - creationTime) > 1)
        {
            if ((inputEvent.HasFlag(InputFlag.SELECT) || inputEvent.HasFlag(InputFlag.TAP)))
            {
                gameObject.SetActive(false);
                MenuManager.PopMenuIf(this);
                // Destroy takes effect at the end of the frame, after the pop above has run.
                if(destroyOnPop)
                    Destroy(gameObject);
            }
        }

    }
}
