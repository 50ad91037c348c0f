using UnityEngine;

public class TargetEnter : TargetBehavior {

    public TargetAnimation enter;
    bool done = false;

    // Use this for initialization
    void Start () {
    
    }
    
    // Update is called once per frame
    void Update () {
        if (timeInBehavior >= timeForBehavior) {
            Play(enter);
        } else {
            return;
        }
        if (!done) {
            if (parent.sprite.isPlaying() && parent.sprite.lastAnimation == lastAnimation){
                return;
            } else {
                done = true;
            }
        }
    }
    
    public override bool Done()
    {
        return done;
    }
}
