/*
 * Tracks the active targets and the grid of cells they occupy, updates them each frame, and
 * reports hits, kills and clears through callbacks. Init builds the cell grid through a zap
 * widget's Setup. RegisterTarget places each target in its nearest cell, and the move behaviors
 * shift it with SwitchCells. Update drives every target and, when none remain, fires onClear and
 * either waits for another wave or shuts down and removes the zap widget. Clear resets all of this
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetManager : Manager {
	private static TargetManager instance;

	public ZapWidget zapWidget;

	[System.Serializable]
    public class MovementCell {
        public Vector2 position = Vector2.zero;
        public List<Target> targets = new List<Target>();

        public MovementCell left;
        public MovementCell right;
        public MovementCell up;
        public MovementCell down;
    }

    public List<Target> targets;
    /// <summary>
    /// The cells are filled in Init; RegisterTarget searches them for the nearest cell.
    /// </summary>
    List<MovementCell> movementGrid = new List<MovementCell>();
    /// <summary>
    /// Maps each registered target to its cell. It must stay in step with each cell's own targets
    /// list; SwitchCells and UnregisterTarget update both.
    /// </summary>
    public Dictionary<Target, MovementCell> targetCell = new Dictionary<Target, MovementCell>();

    public bool active;

    public System.Action onClear;
    public System.Action onHit;
    public System.Action onKill;
	public System.Action onFire;
	public System.Action onTargetHit;

    public bool waitingForWave = false;

    protected override void Init() {
        targets = new List<Target>();
        Object zapGridPrefab = Resources.Load("Menus/ZapGrid");
        GameObject zapGrid = GameObject.Instantiate(zapGridPrefab) as GameObject;
        ZapWidget zw = zapGrid.GetComponent<ZapWidget>();
        zw.transform.parent = SceneManager.Instance.rootObject.transform;
        zw.transform.localPosition = new Vector3(0, 0, -25);
        zw.transform.localPosition = Utils.SnapToInt(zw.transform.localPosition);
        // The grid list is handed to the instantiated widget's Setup before that instance is
        // destroyed.
        zw.Setup(false, movementGrid);
        GameObject.Destroy(zw.gameObject);
    }

	public static TargetManager Instance
	{
		get { return Manager.GetInstance<TargetManager>(ref instance); }
		private set { }
	}

    public void RegisterTarget(Target target) {
        // Duplicates are ignored, and nothing registers while the scene has no guiObjects.
        if (targets.Contains(target) || SceneManager.Instance.guiObjects == null) {
            return;
        }
        targets.Add(target);
        float min = float.MaxValue;
        MovementCell bestCell = null;
        Vector2 targetPos = new Vector2(target.gameObject.transform.position.x, target.gameObject.transform.position.y);
        // Picks the cell nearest to the target by squared distance, with cell positions shifted by
        // guiObjects.offset. Strict < keeps the first of equally near cells.
        foreach (MovementCell movementCell in movementGrid) {
            Vector2 cellPos = new Vector2(movementCell.position.x, movementCell.position.y) + SceneManager.Instance.guiObjects.offset;
            float dist = Vector2.SqrMagnitude(targetPos - cellPos);
            if (dist < min) {
                bestCell = movementCell;
                min = dist;
            }
        }
        bestCell.targets.Add(target);
        targetCell.Add(target, bestCell);
    }

    public void UnregisterTarget(Target target, bool killed=false, bool bombDamage=false, int healthBoost=0, int recharge=0) {
        if (targets.Contains(target)) {

            // Bomb damage calls Hit on every registered target, including the one being removed,
            // since it is still listed at this point.
            if (bombDamage) {
                foreach (Target t in targets) {
                    t.Hit();
                }
            }

            if (healthBoost != 0) {
                zapWidget.AddHealth(healthBoost);
            }
            if (recharge != 0) {
                zapWidget.AddCharge(recharge);
            }

            // The target is removed from its cell, the map and the list together so the three stay
            // consistent.
            targetCell[target].targets.Remove(target);
            targetCell.Remove(target);
            targets.Remove(target);
            // onKill fires only for kills, such as TargetDeath; scripted removals pass false.
            if (killed && onKill != null) {
                onKill();
            }
        }
    }

	public void TargetHit(Target target) {
		if( onTargetHit != null ) 
			onTargetHit();
	}
    
    public void RegisterHit(Target target) {
		zapWidget.Hit();
		if (onHit != null) {
            onHit();
        } else {
            Debug.Log("Hit by " + target.gameObject.name);
        }
    }

    public MovementCell CurrentCell(Target target) {
        if (targetCell.ContainsKey(target)) {
            return targetCell[target];
        } else {
            return null;
        }
    }

    /// <summary>
    /// Requires the target to be registered. The cell changes at once, so other movers see the new
    /// cell as occupied while the move is still playing.
    /// </summary>
    public void SwitchCells(Target target, MovementCell mc) {
        targetCell[target].targets.Remove(target);
        targetCell.Remove(target);
        mc.targets.Add(target);
        targetCell.Add(target, mc);
    }

    /// <summary>
    /// Drops the callbacks and all registrations. With destroy set, the target objects are
    /// destroyed too. The zap widget is popped and destroyed if present.
    /// </summary>
    public void Clear(bool destroy=false) {
        active = false;
        onKill = null;
        onHit = null;
        onClear = null;
        waitingForWave = false;
        if (destroy) {
            foreach (Target target in targets) {
                GameObject.Destroy(target.gameObject);
            }
        }
        targets.Clear();
        targetCell.Clear();
        foreach (MovementCell mc in movementGrid) {
            mc.targets.Clear();
        }
        if (zapWidget != null) {
            MenuManager.PopMenuIf(zapWidget);
            GameObject.Destroy(zapWidget.gameObject);
        }
        zapWidget = null;
    }
    
    void Update () {
        if (SceneManager.Instance.Paused || !active) {
            return;
        }
        // onClear fires once per empty spell. waitingForWave then suppresses it until targets
        // return; otherwise the manager goes inactive.
        if (targets.Count == 0) {
            if (waitingForWave) {
                return;
            }
            if (onClear != null) {
                onClear();
            }
            // The wave flag is read as the exact string "true" from Memory.
            if (Memory.GetString("$hasWave") == "true") {
                waitingForWave = true;
            } else {
                active = false;
                MenuManager.PopMenuIf(zapWidget);
                Object.Destroy(zapWidget.gameObject);
            }
        } else {
            waitingForWave = false;
            // An index loop is used because a target's update can unregister it from this list
            // mid-loop.
            for (int i = 0; i < targets.Count; i++) {
                targets[i].UpdateTarget();
            }
        }
    }
}
