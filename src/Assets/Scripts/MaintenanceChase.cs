/*
 * Runs a turn-based door puzzle on a width-by-height grid of cells. Each cell's north door
 * (NS_x_y) and east door (EW_x_y) keeps its state in Memory as an int, plus a string mirror under
 * the same key with a leading $. Generate seeds the doors and the enemy position, and Display
 * rebuilds the hub and door sprites from Memory, turns each usable door into a SetMenuItem and,
 * when asked, links the items for d-pad moves through BuildNeighbors. Choosing a door in
 * TriggerSelected toggles it and records it in the shared movesThisTurn list until the turn ends
 * through onPlayerMoves or a dialog callback. UpdateEnemy then steps the enemy one cell at a time
 * in a coroutine: UpdateEnemyPosition picks a way, and CheckEnemyToPlayerPosition raises one of
 * four direction flags once the enemy reaches a cell next to the player. Complete tears the menu
 * down and destroys its GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inherits selection, highlighting and menu links from SetMenu; Selected, selected, lastSelected,
/// menuItems, dpad and rollover come from there.
/// </summary>
public class MaintenanceChase : SetMenu
{
    /// <summary>
    /// When false, HandleInput and all three cursor callbacks return at once, so the grid is shown
    /// but can't be changed.
    /// </summary>
    public bool takeInput = true;
    /// <summary>
    /// nodeDict and smiDict map each menu item to its door and back; only AddNodeToSetMenu fills
    /// them, and Display clears them before each redraw.
    /// </summary>
    public Dictionary<SetMenuItem, Node> nodeDict = new Dictionary<SetMenuItem, Node>();
    public Dictionary<Node, SetMenuItem> smiDict = new Dictionary<Node, SetMenuItem>();
    /// <summary>
    /// Maps a door GameObject name such as "NS Node [2, 3]" to its menu item. BuildNeighbors finds
    /// neighbours by rebuilding these names, so the naming in Display and BuildNeighbors must stay
    /// in step.
    /// </summary>
    public Dictionary<string, SetMenuItem> nodeReference = new Dictionary<string, SetMenuItem>();
    public GameObject hub;
    public GameObject nsNode;
    public GameObject ewNode;
    public RagePixelSprite background;
    /// <summary>
    /// Per-cell distances in local units for placing hubs and doors; Display also uses them to size
    /// the background.
    /// </summary>
    public int xSpacing;
    public int ySpacing;
    public Vector3 nsNodeOffset;
    public Vector3 ewNodeOffset;
    public Vector3 backgroundOffset;
    /// <summary>
    /// With allowEmptyInterior, Generate gives each inner door a 20% chance to be blank, which
    /// takes it out of play; allClosed makes every inner door that is not blank start closed.
    /// </summary>
    public static bool allowEmptyInterior = false;
    public static bool allClosed = false;
    /// <summary>
    /// While set, UpdateEnemyPosition only considers neighbours strictly nearer to the player by
    /// Manhattan distance; UpdateEnemy sets it for runs of more than eight steps, and
    /// MoveEnemyToPlayer and Clear reset it.
    /// </summary>
    public static bool beeline = false;
    /// <summary>
    /// Prefix for the enemy position keys: ints under DekkerPositionX and DekkerPositionY, string
    /// mirrors under $DekkerPositionX_string and $DekkerPositionY_string.
    /// </summary>
    public static string enemyString = "DekkerPosition";
    /// <summary>
    /// Door keys (stateString values) changed this turn; TriggerSelected creates the list on first
    /// use, so it stays null until a door is first chosen.
    /// </summary>
    public static List<string> movesThisTurn;
    /// <summary>
    /// Trail of cells the enemy has stood on since the last reset; UpdateEnemyPosition refuses open
    /// ways back onto it and clears it when the enemy is stuck.
    /// </summary>
    public static List<Vector2> dekkerPositions = new List<Vector2>();
    /// <summary>
    /// Grid size in cells; door keys also use index -1 for the border row and column below and left
    /// of the grid.
    /// </summary>
    public static int width = 5;
    public static int height = 5;
    /// <summary>
    /// Number of distinct doors that must be changed before a turn ends without a change to the
    /// player's own cell.
    /// </summary>
    public static int playerMoves = 2;
    /// <summary>
    /// Cleared by Complete; nothing else in this class assigns it.
    /// </summary>
    public static MaintenanceChase activeMenu = null;
    /// <summary>
    /// Hooks supplied from outside; every call site checks for null first.
    /// </summary>
    public static Action onPlayerMoves;
    public static Action onPlayerCellAffected;
    public static Action onPlayerCellBlocked;
    public static Action dekkerFront;
    public static Action dekkerLeft;
    public static Action dekkerRight;
    public static Action dekkerBack;
    public static Action dekkerMove;
    /// <summary>
    /// Door states around the enemy's cell, refreshed by UpdateEnemyPosition and
    /// CheckEnemyToPlayerPosition only for sides inside the grid; a side past the edge keeps
    /// whatever an earlier call stored.
    /// </summary>
    public static Node.State eastState;
    public static Node.State westState;
    public static Node.State northState;
    public static Node.State southState;
    /// <summary>
    /// Set by CheckEnemyToPlayerPosition to tell UpdateEnemyRoutine where the enemy has arrived as
    /// seen from $PlayerOrientation; UpdateEnemy resets all four before a run.
    /// </summary>
    public static bool dekkerToFront = false;
    public static bool dekkerToLeft = false;
    public static bool dekkerToRight = false;
    public static bool dekkerToBack = false;
    /// <summary>
    /// Set when the enemy breaks through a closed door; UpdateEnemyRoutine plays a sound once and
    /// clears it.
    /// </summary>
    public static bool dekkerDestroyedServer = false;
    /// <summary>
    /// The door first selected around the player's cell in Display, used as the fallback selection
    /// in HandleInput.
    /// </summary>
    public SetMenuItem playerNode;
    /// <summary>
    /// Steps added to the current enemy run each time the enemy passes a destroyed door or breaks a
    /// closed one.
    /// </summary>
    private static int extraMoves;

    /// <summary>
    /// Resets the shared static chase state between runs; the door layout and both positions in
    /// Memory are left unchanged.
    /// </summary>
    public static void Clear()
    {
        beeline = false;
        if (dekkerPositions != null)
            dekkerPositions.Clear();
        if (movesThisTurn != null)
            movesThisTurn.Clear();
        if (dekkerPositions != null)
            dekkerPositions.Clear();
        // The string flag that CheckEnemyToPlayerPosition raises when the enemy breaks the door
        // next to the player.
        Memory.SetString("$dekkerDoorExplosion", "false");
    }

    /// <summary>
    /// Starts an enemy run of the given number of steps; more than eight switches beeline on before
    /// the first step.
    /// </summary>
    public void UpdateEnemy(int times)
    {
        dekkerToFront = false;
        dekkerToBack = false;
        dekkerToLeft = false;
        dekkerToRight = false;
        extraMoves = 0;
        if (times > 8)
            beeline = true;
        this.StartCoroutine(UpdateEnemyRoutine(times));
    }

    /// <summary>
    /// Each pass redraws the grid without links, moves the enemy once unless it already stands next
    /// to the player, pauses, then acts on any direction flag. Example: times 2 with one door
    /// broken on the first pass gives extraMoves 1, so the loop runs three passes, entered with
    /// (times, extraMoves) of (2, 0), (1, 1) and (0, 1).
    /// </summary>
    private IEnumerator UpdateEnemyRoutine(int times)
    {
        extraMoves = 0;
        while (times + extraMoves > 0)
        {
            // Draws the current position first, so the enemy is seen before it moves.
            this.Display(false);
            yield return new WaitForSeconds(0.4f);
            // CheckEnemyToPlayerPosition also raises the direction flags; when it returns true the
            // enemy is already beside the player and does not move this pass.
            if (!MaintenanceChase.CheckEnemyToPlayerPosition())
            {
                // The sprites from the earlier Display must go before the grid is drawn again with
                // the new enemy position.
                DestroyChildren();
                MaintenanceChase.UpdateEnemyPosition();
                this.Display(false);
            }
            if (MaintenanceChase.dekkerDestroyedServer)
            {
                MaintenanceChase.dekkerDestroyedServer = false;
                AudioManager.Instance.PlaySound("SingleServerClose", 0.6f);
            }
            // The pause shortens with extra steps: extraMoves 2 waits half a second, extraMoves 4
            // a quarter.
            yield return new WaitForSeconds(extraMoves == 0 ? 1f : 1f / extraMoves);
            // Clears the grid; each branch below either ends the run or leaves the next pass to
            // draw it again.
            this.DestroyChildren();
            bool waitingForDialog = false;
            // Only the first raised flag in the order left, right, back, front is acted on. With
            // no hook for it, the pass just counts down and the loop goes on.
            if (MaintenanceChase.dekkerToLeft)
            {
                if (MaintenanceChase.dekkerLeft != null)
                {
                    times = 0;
                    MaintenanceChase.dekkerLeft();
                    this.MoveEnemyToPlayer();
                    this.Complete();
                    yield break;
                }
            }
            else if (MaintenanceChase.dekkerToRight)
            {
                if (MaintenanceChase.dekkerRight != null)
                {
                    times = 0;
                    MaintenanceChase.dekkerRight();
                    this.MoveEnemyToPlayer();
                    this.Complete();
                    yield break;
                }
            }
            else if (MaintenanceChase.dekkerToBack)
            {
                if (MaintenanceChase.dekkerBack != null)
                {
                    times = 0;
                    MaintenanceChase.dekkerBack();
                    this.MoveEnemyToPlayer();
                    this.Complete();
                    yield break;
                }
            }
            else if (MaintenanceChase.dekkerToFront)
            {
                // A front arrival hands control to a dialog: the menu is hidden, the finish
                // callback is set before dekkerFront runs, and the wait below lasts until the
                // callback clears waitingForDialog.
                if (MaintenanceChase.dekkerFront != null)
                {
                    waitingForDialog = true;
                    this.gameObject.SetActive(false);
                    DialogManager.getInstance().dialogTypewriter.onFinishCallback = () =>
                    {
                        waitingForDialog = false;
                        this.gameObject.SetActive(true);
                        // times is captured by the lambda and still holds this pass's value, so 0
                        // means only extra steps were left; the run then ends through dekkerMove,
                        // otherwise through dekkerBack and MoveEnemyToPlayer.
                        if (times == 0)
                        {
                            if (MaintenanceChase.dekkerMove != null)
                            {
                                times = 0;
                                MaintenanceChase.dekkerMove();
                                Complete();
                            }
                        }
                        else if (MaintenanceChase.dekkerBack != null)
                        {
                            times = 0;
                            MaintenanceChase.dekkerBack();
                            this.MoveEnemyToPlayer();
                            this.Complete();
                        }
                    };
                    MaintenanceChase.dekkerFront();
                }
            }
            else if (MaintenanceChase.dekkerMove != null && times + extraMoves <= 1)
            {
                times = 0;
                MaintenanceChase.dekkerMove();
                Complete();
            }
            while (waitingForDialog)
                yield return new WaitForEndOfFrame();
            --times;
        }
        // Reached when the count runs out without a hook ending the run.
        Complete();
    }

    /// <summary>
    /// Stores the enemy cell as ints and as decimal strings; for example (3, 1) stores 3 and 1
    /// under the int keys and "3" and "1" under the string keys.
    /// </summary>
    public static void UpdateEnemyPositionValues(int x, int y)
    {
        Memory.SetInt(enemyString + "X", x);
        Memory.SetInt(enemyString + "Y", y);
        Memory.SetString("$" + enemyString + "X_string", x.ToString());
        Memory.SetString("$" + enemyString + "Y_string", y.ToString());
    }

    /// <summary>
    /// Puts the enemy on the player's cell and switches the music; it also drops the trail and
    /// beeline so that a later run starts fresh.
    /// </summary>
    public void MoveEnemyToPlayer()
    {
        if (dekkerPositions != null)
            dekkerPositions.Clear();
        MaintenanceChase.beeline = false;
        int x = 0;
        int y = 0;
        // int.TryParse always writes its out value, so a missing or non-numeric string gives 0
        // rather than the initial value.
        int.TryParse(Memory.GetString("$PlayerPositionX"), out x);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out y);
        MaintenanceChase.UpdateEnemyPositionValues(x, y);
        AudioManager.Instance.playMusic("DekkerChase3", 0.4f, 1f, true, true, false, false, false);
    }

    /// <summary>
    /// Trigger holds go to scene navigation. Otherwise SELECT triggers the current door, and each
    /// direction flag follows the matching link. A move onto a null link lets CheckMenuLinks pass
    /// input to another menu; if no menu takes it, the old selection is restored, or playerNode
    /// when there was none.
    /// </summary>
    public override void HandleInput(InputEvent inputEvent)
    {
        if (!this.Enabled || !this.takeInput)
            return;
        if (inputEvent.HasFlag(InputFlag.RIGHT_TRIGGER_HOLD) || inputEvent.HasFlag(InputFlag.LEFT_TRIGGER_HOLD))
        {
            SceneManager.Instance.CheckNavigationForInput(inputEvent);
        }
        else
        {
            // Kept so that a move onto a missing link can be undone below.
            SetMenuItem oldSelection = this.Selected;
            if (this.Selected != null)
            {
                if (inputEvent.HasFlag(InputFlag.SELECT))
                {
                    // dpad marks button-driven selection; only while it is set does an empty
                    // selection fall back to playerNode.
                    this.dpad = true;
                    this.TriggerSelected();
                }
                // Several direction flags in one event apply in turn, each starting from the item
                // the previous one reached.
                if (inputEvent.HasFlag(InputFlag.LEFT))
                {
                    this.Selected = this.Selected.left;
                    this.dpad = true;
                }
                if (inputEvent.HasFlag(InputFlag.RIGHT))
                {
                    this.Selected = this.Selected.right;
                    this.dpad = true;
                }
                if (inputEvent.HasFlag(InputFlag.UP))
                {
                    this.Selected = this.Selected.up;
                    this.dpad = true;
                }
                if (inputEvent.HasFlag(InputFlag.DOWN))
                {
                    this.Selected = this.Selected.down;
                    this.dpad = true;
                }
            }
            else if (this.menuItems.Count > 0 && this.dpad)
            {
                // Without a selection, a d-pad press starts from playerNode.
                this.Selected = this.playerNode;
            }
            // A null selection here means a move hit a missing link, or nothing was selected while
            // dpad was off.
            if (this.Selected == null)
            {
                // With selected null, this only removes the old highlight.
                this.HighlightSelection(true);
                // CheckMenuLinks may pass input to a linked menu, in which case this one keeps no
                // selection.
                if (this.CheckMenuLinks(inputEvent))
                    return;
                if (oldSelection == null)
                {
                    if (this.menuItems.Count == 0)
                        return;
                    oldSelection = this.playerNode;
                }
                this.Selected = oldSelection;
                this.HighlightSelection(false);
            }
            else
            {
                // An unchanged selection needs no redraw; a new item has triggered cleared, so the
                // click guard in AddNodeToSetMenu does not block it while dialog text is shown.
                if (this.Selected == oldSelection)
                    return;
                this.Selected.triggered = false;
                this.HighlightSelection(true);
            }
        }
    }

    /// <summary>
    /// Rebuilds every hub and door sprite under background from Memory and registers each usable
    /// door as a menu item. With buildMenu false, as UpdateEnemyRoutine calls it, no links are
    /// built. Until $chaseStarted is "true", everything is shifted by 50 in y and three extra cells
    /// are drawn below the grid at column 2.
    /// </summary>
    public void Display(bool buildMenu = true)
    {
        // The lookups are emptied first because nodeReference.Add throws on a name already
        // present; the old sprites themselves are removed by DestroyChildren.
        this.smiDict.Clear();
        this.nodeDict.Clear();
        this.nodeReference.Clear();
        this.gameObject.SetActive(true);
        int enemyX = Memory.GetInt(MaintenanceChase.enemyString + "X");
        int enemyY = Memory.GetInt(MaintenanceChase.enemyString + "Y");
        int playerX = 0;
        int playerY = 0;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out playerX);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out playerY);
        string orientation = Memory.GetString("$PlayerOrientation");
        bool chaseStarted = Memory.GetString("$chaseStarted") == "true";
        this.background.transform.localPosition = this.backgroundOffset;
        // Sizes the background to the grid extent less the offset; for example ySpacing 40, height
        // 5 and offset y 10 give 190 for the first argument.
        this.background.SetSize(this.ySpacing * MaintenanceChase.height - (int)this.backgroundOffset.y, this.xSpacing * MaintenanceChase.width - (int)this.backgroundOffset.x);
        // Set below to the first selectable door of the player's cell in scan order: rows from -1
        // upward, columns from -1 rightward, and in each cell the north door before the east one.
        this.selected = null;
        for (int y = -1; y < MaintenanceChase.height; ++y)
        {
            for (int x = -1; x < MaintenanceChase.width; ++x)
            {
                // Row and column -1 get no hubs except (2, -1), the cell just below the grid.
                if (y >= 0 && x >= 0 || y == -1 && x == 2)
                {
                    GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.hub);
                    gameObject.transform.parent = this.background.transform;
                    gameObject.name = "Hub [" + x + ", " + y + "]";
                    gameObject.transform.localPosition = new Vector3(this.xSpacing * x, this.ySpacing * y + (chaseStarted ? 0 : 50), 0.0f) - this.backgroundOffset;
                    // & binds tighter than &&, so the enemy marker needs both the cell match and
                    // chaseStarted; otherwise the player's cell shows the child named by
                    // $PlayerOrientation.
                    if (x == enemyX && y == enemyY & chaseStarted)
                        gameObject.transform.FindChild("Enemy").gameObject.SetActive(true);
                    else if (x == playerX && y == playerY)
                        gameObject.transform.FindChild(orientation).gameObject.SetActive(true);
                }
                // NS Node [x, y] is the north door of cell (x, y), the way to (x, y + 1), drawn at
                // the cell position plus nsNodeOffset.
                if (x >= 0 && x < MaintenanceChase.width)
                {
                    GameObject go = UnityEngine.Object.Instantiate<GameObject>(this.nsNode);
                    go.transform.parent = this.background.transform;
                    go.transform.localPosition = new Vector3(this.xSpacing * x, this.ySpacing * y + (chaseStarted ? 0 : 50), 0.0f) + this.nsNodeOffset - this.backgroundOffset;
                    go.name = "NS Node [" + x + ", " + y + "]";
                    Node node = new Node();
                    node.sprite = go.GetComponent<RagePixelSprite>();
                    // Binding the key loads the state from Memory and writes it back through
                    // SetState, which also starts that state's animation.
                    node.SetStateString("NS_" + x + "_" + y + "_State");
                    node.pos = new Vector2(x, y);
                    SetMenuItem setMenuItem = null;
                    // Blank and locked north doors are drawn but get no menu item, so they can't
                    // be selected or linked.
                    if (!node.GetState().ToString().Contains("blank") && node.GetState() != Node.State.locked)
                        setMenuItem = this.AddNodeToSetMenu(node);
                    // Matches the player's north door (y) or south door (y - 1); the first match
                    // wins because selected must still be null.
                    if (x == playerX && (y == playerY || y == playerY - 1) && this.selected == null)
                        this.selected = setMenuItem;
                    if (setMenuItem != null)
                        this.nodeReference.Add(go.name, setMenuItem);
                }
                // EW Node [x, y] is the east door of cell (x, y); row -1 has only columns 1 and 2,
                // the two side doors of hub (2, -1).
                if (y >= 0 && y < MaintenanceChase.height || y == -1 && (x == 2 || x == 1))
                {
                    GameObject go = UnityEngine.Object.Instantiate<GameObject>(this.ewNode);
                    go.transform.parent = this.background.transform;
                    go.transform.localPosition = new Vector3(this.xSpacing * x, this.ySpacing * y + (chaseStarted ? 0 : 50), 0.0f) + this.ewNodeOffset - this.backgroundOffset;
                    go.name = "EW Node [" + x + ", " + y + "]";
                    Node node = new Node();
                    node.sprite = go.GetComponent<RagePixelSprite>();
                    node.SetStateString("EW_" + x + "_" + y + "_State");
                    node.pos = new Vector2(x, y);
                    SetMenuItem setMenuItem = null;
                    // Unlike north doors, a locked east door still becomes a menu item.
                    if (!node.GetState().ToString().Contains("blank"))
                        setMenuItem = this.AddNodeToSetMenu(node);
                    // Matches the player's east door (x) or west door (x - 1).
                    if ((x == playerX || x == playerX - 1) && y == playerY && this.selected == null)
                        this.selected = setMenuItem;
                    if (setMenuItem != null)
                        this.nodeReference.Add(go.name, setMenuItem);
                }
                // Updated after every cell, so after the loops it holds the final selection.
                this.playerNode = this.selected;
            }
        }
        // The extra cells are decoration: their nodes have no state key, so SetState changes only
        // the animation without writing Memory, and none of them becomes a menu item or enters
        // nodeReference.
        if (!chaseStarted)
        {
            int x1 = 2;
            for (int y1 = -4; y1 < -1; ++y1)
            {
                GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.hub);
                gameObject.transform.parent = this.background.transform;
                gameObject.name = "Hub [" + x1 + ", " + y1 + "]";
                gameObject.transform.localPosition = new Vector3(this.xSpacing * x1, this.ySpacing * y1 + (chaseStarted ? 0 : 50), 0.0f) - this.backgroundOffset;
                if (y1 == -2)
                    gameObject.transform.FindChild("Friends").gameObject.SetActive(true);
                GameObject go1 = UnityEngine.Object.Instantiate<GameObject>(this.nsNode);
                go1.transform.parent = this.background.transform;
                go1.transform.localPosition = new Vector3(this.xSpacing * x1, this.ySpacing * y1 + (chaseStarted ? 0 : 50), 0.0f) + this.nsNodeOffset - this.backgroundOffset;
                go1.name = "NS Node [" + x1 + ", " + y1 + "]";
                new Node() { sprite = go1.GetComponent<RagePixelSprite>() }.SetState(Node.State.locked);
                GameObject go2 = UnityEngine.Object.Instantiate<GameObject>(this.ewNode);
                go2.transform.parent = this.background.transform;
                // The two side doors of each extra cell sit at columns 1 and 2 of that row and
                // show the blank side frames.
                go2.transform.localPosition = new Vector3(this.xSpacing * (x1 - 1), this.ySpacing * y1 + (chaseStarted ? 0 : 50), 0.0f) + this.ewNodeOffset - this.backgroundOffset;
                go2.name = "EW Node [" + x1 + ", " + y1 + "]";
                new Node() { sprite = go2.GetComponent<RagePixelSprite>() }.SetState(Node.State.blank_e);
                GameObject go3 = UnityEngine.Object.Instantiate<GameObject>(this.ewNode);
                go3.transform.parent = this.background.transform;
                go3.transform.localPosition = new Vector3(this.xSpacing * x1, this.ySpacing * y1 + (chaseStarted ? 0 : 50), 0.0f) + this.ewNodeOffset - this.backgroundOffset;
                go3.name = "EW Node [" + x1 + ", " + y1 + "]";
                new Node() { sprite = go3.GetComponent<RagePixelSprite>() }.SetState(Node.State.blank_w);
            }
        }
        if (!buildMenu)
            return;
        this.BuildNeighbors();
    }

    /// <summary>
    /// Wraps a door's GameObject in a SetMenuItem, records it in both maps and in menuItems, and
    /// wires the cursor. Hovering selects the door, leaving it reselects whatever the cursor still
    /// covers, and a click on the selected door triggers it.
    /// </summary>
    private SetMenuItem AddNodeToSetMenu(Node node)
    {
        GameObject gameObject = node.sprite.gameObject;
        SetMenuItem item = new SetMenuItem();
        item.item = gameObject;
        this.nodeDict.Add(item, node);
        this.smiDict.Add(node, item);
        CursorCollider cursorCollider = gameObject.GetComponent<CursorCollider>();
        // Reuses a CursorCollider already on the object; otherwise it adds one that tracks the
        // object's BoxCollider2D.
        if (cursorCollider == null)
        {
            BoxCollider2D component = gameObject.GetComponent<BoxCollider2D>();
            cursorCollider = gameObject.AddComponent<CursorCollider>();
            cursorCollider.Colliders.Add(component);
        }
        cursorCollider.triggerOnHold = true;
        cursorCollider.activeRegion = this.activeRegion;
        cursorCollider.OnMouseEnter = enteredObject =>
        {
            // Ignored while input is off, or while this menu is disabled and has no enabled link;
            // a disabled menu that has a link is pushed through MenuManager on the next frame.
            if (!this.takeInput || !this.Enabled && !this.HasEnabledLink())
                return;
            if (!this.Enabled)
                MenuManager.PushMenuNextFrame(this);
            this.dpad = false;
            foreach (SetMenuItem menuItem in this.menuItems)
            {
                if (menuItem.item == enteredObject)
                {
                    // Keeps the current selection when its z is lower than the entered item's and
                    // the cursor is still over it, so overlapping colliders don't flip the
                    // selection.
                    if (this.Selected != null && menuItem != null && this.Selected.item.transform.position.z < menuItem.item.transform.position.z && this.Selected.item.GetComponent<CursorCollider>().HasMouseOver())
                        break;
                    this.Selected = menuItem;
                    this.HighlightSelection(true);
                    break;
                }
            }
        };
        cursorCollider.OnMouseExit = exitedObject =>
        {
            if (!this.takeInput || this.Selected == null)
                return;
            this.Selected.triggered = false;
            this.dpad = false;
            // Only leaving the selected item clears the selection, and only while this menu or one
            // of its links is active.
            if (this.Selected.item != exitedObject || !this.Enabled && !this.HasEnabledLink())
                return;
            this.Selected = null;
            this.HighlightSelection(true);
            float min = float.MaxValue;
            // Among the items still under the cursor, the one with the lowest local z wins; for
            // example z values 2 and -1 pick the -1 item.
            foreach (SetMenuItem menuItem in this.menuItems)
            {
                if (menuItem.item.GetComponent<CursorCollider>() && menuItem.item.GetComponent<CursorCollider>().HasMouseOver())
                {
                    if (min > menuItem.item.transform.localPosition.z)
                    {
                        min = menuItem.item.transform.localPosition.z;
                        this.Selected = menuItem;
                    }
                }
            }
            if (this.Selected != null)
            {
                if (this.rollover)
                {
                    // The rollover text is the SetTag descriptive name, or the object name when
                    // that is empty; without a SetTag the text is left as it was.
                    SetTag component = this.selected.item.GetComponent<SetTag>();
                    if (component != null)
                        this.SetRollover(component.descriptiveName != string.Empty ? component.descriptiveName : this.Selected.item.name);
                }
                this.HighlightSelection(true);
            }
            else
            {
                if (!this.rollover)
                    return;
                this.SetRollover(string.Empty);
            }
        };
        cursorCollider.OnMouseClick = clickedObject =>
        {
            // A click counts only on the selected item while input is on and the menu or a link is
            // active; a repeat click on an already triggered item is ignored while the dialog is
            // typing or still shows text.
            if (!this.takeInput || this.Selected == null || this.Selected.item == null || clickedObject != this.Selected.item || !this.Enabled && !this.HasEnabledLink() || this.Selected.triggered && (DialogManager.getInstance().dialogTypewriter.typing || DialogManager.getInstance().dialogTypewriter.Text.Trim().Length != 0))
                return;
            this.TriggerSelected();
            if (DialogManager.getInstance().dialogTypewriter == null)
                return;
            DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
        };
        this.menuItems.Add(item);
        return item;
    }

    /// <summary>
    /// Links menu items by rebuilding the names Display gave them. Whole float positions print
    /// without decimals, so pos (2, 3) yields "NS Node [2, 3]", matching the names built from ints.
    /// Each link is set both ways, so a later item can overwrite a reverse link that an earlier one
    /// set.
    /// </summary>
    public void BuildNeighbors()
    {
        using (List<SetMenuItem>.Enumerator enumerator = this.menuItems.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                SetMenuItem current = enumerator.Current;
                Node node = this.nodeDict[current];
                // For a north door at (x, y), each direction tries an east door first and then a
                // north door: up EW (x, y + 1) then NS (x, y + 1), down EW (x, y) then NS (x, y -
                // 1), right EW (x, y + 1) then NS (x + 1, y), left EW (x - 1, y + 1) then NS (x -
                // 1, y). When EW (x, y + 1) exists, up and right both lead to it.
                if (current.item.name.StartsWith("NS"))
                {
                    string upEW = "EW Node [" + node.pos.x + ", " + (node.pos.y + 1f) + "]";
                    string downEW = "EW Node [" + node.pos.x + ", " + node.pos.y + "]";
                    string leftEW = "EW Node [" + (node.pos.x - 1f) + ", " + (node.pos.y + 1f) + "]";
                    string rightEW = "EW Node [" + node.pos.x + ", " + (node.pos.y + 1f) + "]";
                    string upNS = "NS Node [" + node.pos.x + ", " + (node.pos.y + 1f) + "]";
                    string downNS = "NS Node [" + node.pos.x + ", " + (node.pos.y - 1f) + "]";
                    string leftNS = "NS Node [" + (node.pos.x - 1f) + ", " + node.pos.y + "]";
                    string rightNS = "NS Node [" + (node.pos.x + 1f) + ", " + node.pos.y + "]";
                    if (this.nodeReference.ContainsKey(upEW))
                    {
                        current.up = this.nodeReference[upEW];
                        current.up.down = current;
                    }
                    else if (this.nodeReference.ContainsKey(upNS))
                    {
                        current.up = this.nodeReference[upNS];
                        current.up.down = current;
                    }
                    if (this.nodeReference.ContainsKey(downEW))
                    {
                        current.down = this.nodeReference[downEW];
                        current.down.up = current;
                    }
                    else if (this.nodeReference.ContainsKey(downNS))
                    {
                        current.down = this.nodeReference[downNS];
                        current.down.up = current;
                    }
                    if (this.nodeReference.ContainsKey(rightEW))
                    {
                        current.right = this.nodeReference[rightEW];
                        current.right.left = current;
                    }
                    else if (this.nodeReference.ContainsKey(rightNS))
                    {
                        current.right = this.nodeReference[rightNS];
                        current.right.left = current;
                    }
                    if (this.nodeReference.ContainsKey(leftEW))
                    {
                        current.left = this.nodeReference[leftEW];
                        current.left.right = current;
                    }
                    else if (this.nodeReference.ContainsKey(leftNS))
                    {
                        current.left = this.nodeReference[leftNS];
                        current.left.right = current;
                    }
                }
                else if (current.item.name.StartsWith("EW") && node.pos.y == 0f)
                {
                    string leftEW = "EW Node [" + (node.pos.x - 1f) + ", " + node.pos.y + "]";
                    string rightEW = "EW Node [" + (node.pos.x + 1f) + ", " + node.pos.y + "]";
                    if (this.nodeReference.ContainsKey(rightEW))
                    {
                        current.right = this.nodeReference[rightEW];
                        current.right.left = current;
                    }
                    if (this.nodeReference.ContainsKey(leftEW))
                    {
                        current.left = this.nodeReference[leftEW];
                        current.left.right = current;
                    }
                }
            }
        }
        // After sorting, the selection is set again to the item holding the same GameObject; if no
        // item holds it, the selection ends up null.
        this.menuItems.Sort(new SetMenuSorter());
        if (this.menuItems.Count == 0 && !this.useInteractionMenu)
            return;
        if (this.Selected != null)
        {
            GameObject currentlySelectedGameObject = this.Selected.item;
            this.Selected = null;
            using (List<SetMenuItem>.Enumerator enumerator = this.menuItems.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SetMenuItem current = enumerator.Current;
                    if (current.item == currentlySelectedGameObject)
                    {
                        this.Selected = current;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every hub and door sprite drawn by Display; Unity carries out Destroy at the end of
    /// the frame, so the objects still exist until then.
    /// </summary>
    protected void DestroyChildren()
    {
        foreach (Transform child in this.background.transform)
            UnityEngine.Object.Destroy(child.gameObject);
    }

    /// <summary>
    /// Ends this menu: the sprites are removed, the menu is popped through PopMenuIf, its
    /// GameObject is destroyed and the turn's move list is emptied.
    /// </summary>
    protected void Complete()
    {
        this.DestroyChildren();
        MenuManager.PopMenuIf(this);
        MaintenanceChase.activeMenu = null;
        UnityEngine.Object.Destroy(this.gameObject);
        if (movesThisTurn == null)
            return;
        movesThisTurn.Clear();
    }

    /// <summary>
    /// Applies a click or SELECT to the selected door. A destroyed door only plays an error sound.
    /// Until $chaseStarted is "true", only doors of the player's own cell may change, and
    /// onPlayerCellBlocked handles the rest. Otherwise the door toggles between closed and open,
    /// joins or leaves movesThisTurn, and the turn may end.
    /// </summary>
    protected override void TriggerSelected()
    {
        Node node = this.nodeDict[this.selected];
        if (node.GetState() == Node.State.destroyed)
        {
            AudioManager.Instance.PlaySound("Error");
        }
        else
        {
            int playerX = -1;
            int playerY = -1;
            int.TryParse(Memory.GetString("$PlayerPositionX"), out playerX);
            int.TryParse(Memory.GetString("$PlayerPositionY"), out playerY);
            bool chaseStarted = Memory.GetString("$chaseStarted").Equals("true");
            // True when the door is one of the four sides of the player's cell: east EW_x_y, north
            // NS_x_y, west EW_(x-1)_y or south NS_x_(y-1); for example player (2, 3) matches
            // EW_1_3 and NS_2_2.
            bool canGoBack = node.stateString == "EW_" + playerX + "_" + playerY + "_State" || node.stateString == "NS_" + playerX + "_" + playerY + "_State" || node.stateString == "EW_" + (playerX - 1) + "_" + playerY + "_State" || node.stateString == "NS_" + playerX + "_" + (playerY - 1) + "_State";
            if (!canGoBack && !chaseStarted && MaintenanceChase.onPlayerCellBlocked != null)
            {
                MaintenanceChase.onPlayerCellBlocked();
            }
            else
            {
                // Locked and other states pass through unchanged but are still recorded below.
                switch (node.GetState())
                {
                    case Node.State.closed:
                        node.SetState(Node.State.open);
                        break;
                    case Node.State.open:
                        // When onPlayerCellBlocked is set, closing a door of the player's own cell
                        // is refused if $PlayerSpaces is 1 or less, or missing (parsed as 0); the
                        // door stays open and no move is recorded.
                        if (canGoBack)
                        {
                            int playerSpaces = -1;
                            int.TryParse(Memory.GetString("$PlayerSpaces"), out playerSpaces);
                            if (playerSpaces <= 1 && MaintenanceChase.onPlayerCellBlocked != null)
                            {
                                MaintenanceChase.onPlayerCellBlocked();
                                return;
                            }
                        }
                        node.SetState(Node.State.closed);
                        break;
                }
                if (MaintenanceChase.movesThisTurn == null)
                    MaintenanceChase.movesThisTurn = new List<string>();
                // Choosing the same door again removes it, so undoing a change gives the move
                // back: opening and then closing EW_1_3 leaves the count at 0.
                if (!MaintenanceChase.movesThisTurn.Contains(node.stateString))
                    MaintenanceChase.movesThisTurn.Add(node.stateString);
                else
                    MaintenanceChase.movesThisTurn.Remove(node.stateString);
                // A change to the player's own cell goes through a dialog: the menu is hidden, and
                // the finish callback is set before onPlayerCellAffected runs.
                if (MaintenanceChase.onPlayerCellAffected != null && canGoBack)
                {
                    this.gameObject.SetActive(false);
                    DialogManager.getInstance().dialogTypewriter.onFinishCallback = () =>
                    {
                        // During the chase the menu comes back while fewer than playerMoves doors
                        // have been changed; otherwise the turn ends.
                        if (chaseStarted && MaintenanceChase.movesThisTurn.Count < MaintenanceChase.playerMoves)
                        {
                            this.gameObject.SetActive(true);
                        }
                        else
                        {
                            // Before the chase, the player's north door is locked in Memory and
                            // its string mirror is set to "blank", so the next Display draws it
                            // but offers no menu item for it.
                            if (!chaseStarted)
                            {
                                Memory.SetInt("NS_" + playerX + "_" + playerY + "_State", (int)Node.State.locked);
                                Memory.SetString("$NS_" + playerX + "_" + playerY + "_State", "blank", true);
                            }
                            else if (MaintenanceChase.onPlayerMoves != null)
                                MaintenanceChase.onPlayerMoves();
                            DialogManager.getInstance().dialogTypewriter.onFinishCallback = null;
                            this.Complete();
                        }
                    };
                    MaintenanceChase.onPlayerCellAffected();
                }
                else
                {
                    // Ends the turn once playerMoves distinct doors are recorded, or when an
                    // own-cell door changed and the list is not empty; with playerMoves 2, one
                    // outside door keeps the menu open and a second ends it. Own-cell doors reach
                    // this branch only when onPlayerCellAffected is unset.
                    if (!(MaintenanceChase.movesThisTurn.Count >= MaintenanceChase.playerMoves || canGoBack && MaintenanceChase.movesThisTurn.Count != 0))
                        return;
                    if (MaintenanceChase.onPlayerMoves != null)
                    {
                        MaintenanceChase.onPlayerMoves();
                        DialogManager.getInstance().dialogTypewriter.onFinishCallback = null;
                    }
                    this.Complete();
                }
            }
        }
    }

    /// <summary>
    /// Moves the enemy one cell. A side inside the grid whose door is open or destroyed is an open
    /// way and a closed door is a closed way; blank and locked doors are neither, and under beeline
    /// only sides nearer to the player count. Open ways back onto the trail are dropped and one is
    /// chosen at random; only when no open way is left does the enemy break a random closed door,
    /// marking it destroyed and adding an extra step.
    /// </summary>
    private static void UpdateEnemyPosition()
    {
        int x = Memory.GetInt(MaintenanceChase.enemyString + "X");
        int y = Memory.GetInt(MaintenanceChase.enemyString + "Y");
        int playerX = -1;
        int playerY = -1;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out playerX);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out playerY);
        // Manhattan distance; for example enemy (0, 0) and player (2, 3) give 5, and under beeline
        // a neighbour must score less.
        int distance = Mathf.Abs(x - playerX) + Mathf.Abs(y - playerY);
        // The starting cell joins the trail before the neighbours are filtered.
        MaintenanceChase.dekkerPositions.Add(new Vector2(x, y));
        List<Vector2> openWays = new List<Vector2>();
        List<Vector2> closedWays = new List<Vector2>();
        Dictionary<Vector2, Node.State> doorStates = new Dictionary<Vector2, Node.State>();
        // East door EW_x_y leads to (x + 1, y); each side is skipped at the grid edge, so no key
        // outside the grid is read.
        if (x < MaintenanceChase.width - 1)
        {
            MaintenanceChase.eastState = (Node.State)Memory.GetInt("EW_" + x + "_" + y + "_State");
            Vector2 neighbor = new Vector2(x + 1, y);
            doorStates.Add(neighbor, MaintenanceChase.eastState);
            if (!MaintenanceChase.beeline || Mathf.Abs(neighbor.x - playerX) + Mathf.Abs(neighbor.y - playerY) < distance)
            {
                switch (MaintenanceChase.eastState)
                {
                    case Node.State.open:
                    case Node.State.destroyed:
                        openWays.Add(neighbor);
                        break;
                    case Node.State.closed:
                        closedWays.Add(neighbor);
                        break;
                }
            }
        }
        // West door EW_(x-1)_y leads to (x - 1, y).
        if (x > 0)
        {
            MaintenanceChase.westState = (Node.State)Memory.GetInt("EW_" + (x - 1) + "_" + y + "_State");
            Vector2 neighbor = new Vector2(x - 1, y);
            doorStates.Add(neighbor, MaintenanceChase.westState);
            if (!MaintenanceChase.beeline || Mathf.Abs(neighbor.x - playerX) + Mathf.Abs(neighbor.y - playerY) < distance)
            {
                switch (MaintenanceChase.westState)
                {
                    case Node.State.open:
                    case Node.State.destroyed:
                        openWays.Add(neighbor);
                        break;
                    case Node.State.closed:
                        closedWays.Add(neighbor);
                        break;
                }
            }
        }
        // North door NS_x_y leads to (x, y + 1).
        if (y < MaintenanceChase.height - 1)
        {
            MaintenanceChase.northState = (Node.State)Memory.GetInt("NS_" + x + "_" + y + "_State");
            Vector2 neighbor = new Vector2(x, y + 1);
            doorStates.Add(neighbor, MaintenanceChase.northState);
            if (!MaintenanceChase.beeline || Mathf.Abs(neighbor.x - playerX) + Mathf.Abs(neighbor.y - playerY) < distance)
            {
                switch (MaintenanceChase.northState)
                {
                    case Node.State.open:
                    case Node.State.destroyed:
                        openWays.Add(neighbor);
                        break;
                    case Node.State.closed:
                        closedWays.Add(neighbor);
                        break;
                }
            }
        }
        // South door NS_x_(y-1) leads to (x, y - 1).
        if (y > 0)
        {
            MaintenanceChase.southState = (Node.State)Memory.GetInt("NS_" + x + "_" + (y - 1) + "_State");
            Vector2 neighbor = new Vector2(x, y - 1);
            doorStates.Add(neighbor, MaintenanceChase.southState);
            if (!MaintenanceChase.beeline || Mathf.Abs(neighbor.x - playerX) + Mathf.Abs(neighbor.y - playerY) < distance)
            {
                switch (MaintenanceChase.southState)
                {
                    case Node.State.open:
                    case Node.State.destroyed:
                        openWays.Add(neighbor);
                        break;
                    case Node.State.closed:
                        closedWays.Add(neighbor);
                        break;
                }
            }
        }
        // Steps the index back after each RemoveAt so that no entry is skipped; closed ways are
        // not checked against the trail.
        for (int index = 0; index < openWays.Count; ++index)
        {
            if (MaintenanceChase.dekkerPositions.Contains(openWays[index]))
            {
                openWays.RemoveAt(index);
                --index;
            }
        }
        if (openWays.Count == 0 && closedWays.Count == 0)
        {
            // Only a trail to forget or a beeline to drop opens another way; walled in, he stays.
            bool retry = dekkerPositions.Count > 1 || MaintenanceChase.beeline;
            // The next call runs under beeline only with a trail of two or more cells, kept if
            // already on and otherwise set by a coin flip. The recursion stops quickly: after the
            // clear, the next call starts with a one-cell trail, so it retries only while beeline
            // is on, and that retry turns beeline off.
            MaintenanceChase.beeline = dekkerPositions.Count > 1 && (MaintenanceChase.beeline || UnityEngine.Random.value > 0.5f);
            if (dekkerPositions != null)
                dekkerPositions.Clear();
            if (retry)
                MaintenanceChase.UpdateEnemyPosition();
        }
        else if (openWays.Count > 0)
        {
            // Random.value lies in [0, 1] and is scaled to 0..1000 before the modulo; for example
            // 0.4567 gives 456, and with three ways 456 % 3 = 0 picks the first.
            Vector2 destination = openWays[(int)((double)UnityEngine.Random.value * 1000.0) % openWays.Count];
            // Passing a door that is already destroyed costs an extra step.
            if (doorStates[destination] == Node.State.destroyed)
                ++MaintenanceChase.extraMoves;
            MaintenanceChase.UpdateEnemyPositionValues((int)destination.x, (int)destination.y);
        }
        else
        {
            MaintenanceChase.dekkerPositions.Add(new Vector2(x, y));
            Vector2 destination = closedWays[(int)((double)UnityEngine.Random.value * 1000.0) % closedWays.Count];
            MaintenanceChase.dekkerDestroyedServer = true;
            MaintenanceChase.UpdateEnemyPositionValues((int)destination.x, (int)destination.y);
            // The broken door follows from the step direction; for example from (1, 2) to (1, 3)
            // it is NS_1_2, and from (1, 2) to (0, 2) it is EW_0_2.
            if (destination.y > y)
            {
                Memory.SetInt("NS_" + x + "_" + y + "_State", (int)Node.State.destroyed);
                ++MaintenanceChase.extraMoves;
            }
            else if (destination.y < y)
            {
                Memory.SetInt("NS_" + x + "_" + (y - 1) + "_State", (int)Node.State.destroyed);
                ++MaintenanceChase.extraMoves;
            }
            else if (destination.x > x)
            {
                Memory.SetInt("EW_" + x + "_" + y + "_State", (int)Node.State.destroyed);
                ++MaintenanceChase.extraMoves;
            }
            else
            {
                Memory.SetInt("EW_" + (x - 1) + "_" + y + "_State", (int)Node.State.destroyed);
                ++MaintenanceChase.extraMoves;
            }
        }
        // Called again for its flags after the move; its return value is not used here.
        MaintenanceChase.CheckEnemyToPlayerPosition();
    }

    /// <summary>
    /// Returns true and raises one direction flag when the player's cell is next to the enemy's
    /// with a non-blank door between them; a closed door there is marked destroyed and
    /// $dekkerDoorExplosion is set to "true". $PlayerOrientation decides which flag is raised. The
    /// method also picks the chase music by distance.
    /// </summary>
    private static bool CheckEnemyToPlayerPosition()
    {
        int x = Memory.GetInt(MaintenanceChase.enemyString + "X");
        int y = Memory.GetInt(MaintenanceChase.enemyString + "Y");
        if (x < MaintenanceChase.width - 1)
            MaintenanceChase.eastState = (Node.State)Memory.GetInt("EW_" + x + "_" + y + "_State");
        if (x > 0)
            MaintenanceChase.westState = (Node.State)Memory.GetInt("EW_" + (x - 1) + "_" + y + "_State");
        if (y < MaintenanceChase.height - 1)
            MaintenanceChase.northState = (Node.State)Memory.GetInt("NS_" + x + "_" + y + "_State");
        if (y > 0)
            MaintenanceChase.southState = (Node.State)Memory.GetInt("NS_" + x + "_" + (y - 1) + "_State");
        int playerX = -1;
        int playerY = -1;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out playerX);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out playerY);
        string orientation = Memory.GetString("$PlayerOrientation");
        int distance = Mathf.Abs(x - playerX) + Mathf.Abs(y - playerY);
        // Within three steps by Manhattan distance the second chase track plays; for example enemy
        // (2, 4) and player (2, 1) are 3 apart.
        if (distance <= 3)
            AudioManager.Instance.playMusic("DekkerChase2", 0.4f, 1f, true, true, false, false, false);
        else
            AudioManager.Instance.playMusic("DekkerChase1", 0.5f, 1f, true, true, false, false, false);
        if (playerX == x)
        {
            // The enemy is one row north of the player, for example enemy (2, 3) and player (2, 2)
            // with door NS_2_2 between them; a player facing north then has the enemy in front.
            if (y - playerY == 1 && !MaintenanceChase.southState.ToString().Contains("blank"))
            {
                if (MaintenanceChase.southState == Node.State.closed)
                {
                    Memory.SetInt("NS_" + x + "_" + (y - 1) + "_State", (int)Node.State.destroyed);
                    Memory.SetString("$dekkerDoorExplosion", "true");
                }
                // An orientation other than the four names raises no flag and falls through to
                // return false, after the door may already have been marked destroyed.
                switch (orientation)
                {
                    case "north":
                        MaintenanceChase.dekkerToFront = true;
                        return true;
                    case "south":
                        MaintenanceChase.dekkerToBack = true;
                        return true;
                    case "east":
                        MaintenanceChase.dekkerToLeft = true;
                        // NS_x_(y-2) is the player's own south door; it is marked destroyed only
                        // when the enemy's north door reads closed.
                        if (y >= 2 && MaintenanceChase.northState == Node.State.closed)
                            Memory.SetInt("NS_" + x + "_" + (y - 2) + "_State", (int)Node.State.destroyed);
                        return true;
                    case "west":
                        MaintenanceChase.dekkerToRight = true;
                        if (y >= 2 && MaintenanceChase.northState == Node.State.closed)
                            Memory.SetInt("NS_" + x + "_" + (y - 2) + "_State", (int)Node.State.destroyed);
                        return true;
                }
            }
            else if (y - playerY == -1 && !MaintenanceChase.northState.ToString().Contains("blank"))
            {
                if (MaintenanceChase.northState == Node.State.closed)
                {
                    Memory.SetInt("NS_" + x + "_" + y + "_State", (int)Node.State.destroyed);
                    Memory.SetString("$dekkerDoorExplosion", "true");
                }
                switch (orientation)
                {
                    case "north":
                        MaintenanceChase.dekkerToBack = true;
                        return true;
                    case "south":
                        MaintenanceChase.dekkerToFront = true;
                        return true;
                    case "east":
                        MaintenanceChase.dekkerToRight = true;
                        // NS_x_(y+1) is the player's own north door; it is marked destroyed only
                        // when the enemy's south door reads closed.
                        if (y < MaintenanceChase.height - 2 && MaintenanceChase.southState == Node.State.closed)
                            Memory.SetInt("NS_" + x + "_" + (y + 1) + "_State", (int)Node.State.destroyed);
                        return true;
                    case "west":
                        MaintenanceChase.dekkerToLeft = true;
                        if (y < MaintenanceChase.height - 2 && MaintenanceChase.southState == Node.State.closed)
                            Memory.SetInt("NS_" + x + "_" + (y + 1) + "_State", (int)Node.State.destroyed);
                        return true;
                }
            }
        }
        else if (playerY == y)
        {
            // The enemy is one column west of the player, through its east door EW_x_y; a player
            // facing north has it on the left.
            if (x - playerX == -1 && !MaintenanceChase.eastState.ToString().Contains("blank"))
            {
                if (MaintenanceChase.eastState == Node.State.closed)
                {
                    Memory.SetInt("EW_" + x + "_" + y + "_State", (int)Node.State.destroyed);
                    Memory.SetString("$dekkerDoorExplosion", "true");
                }
                switch (orientation)
                {
                    case "north":
                        MaintenanceChase.dekkerToLeft = true;
                        // EW_(x+1)_y is the player's own east door; it is marked destroyed only
                        // when the enemy's west door reads closed.
                        if (x < MaintenanceChase.width - 2 && MaintenanceChase.westState == Node.State.closed)
                            Memory.SetInt("EW_" + (x + 1) + "_" + y + "_State", (int)Node.State.destroyed);
                        return true;
                    case "south":
                        MaintenanceChase.dekkerToRight = true;
                        if (x < MaintenanceChase.width - 2 && MaintenanceChase.westState == Node.State.closed)
                            Memory.SetInt("EW_" + (x + 1) + "_" + y + "_State", (int)Node.State.destroyed);
                        return true;
                    case "east":
                        MaintenanceChase.dekkerToBack = true;
                        return true;
                    case "west":
                        MaintenanceChase.dekkerToFront = true;
                        return true;
                }
            }
            else if (x - playerX == 1 && !MaintenanceChase.westState.ToString().Contains("blank"))
            {
                if (MaintenanceChase.westState == Node.State.closed)
                {
                    Memory.SetInt("EW_" + (x - 1) + "_" + y + "_State", (int)Node.State.destroyed);
                    Memory.SetString("$dekkerDoorExplosion", "true");
                }
                switch (orientation)
                {
                    case "north":
                        MaintenanceChase.dekkerToRight = true;
                        // EW_(x-2)_y is the player's own west door; it is marked destroyed only
                        // when the enemy's east door reads closed.
                        if (x >= 2 && MaintenanceChase.eastState == Node.State.closed)
                            Memory.SetInt("EW_" + (x - 2) + "_" + y + "_State", (int)Node.State.destroyed);
                        return true;
                    case "south":
                        MaintenanceChase.dekkerToLeft = true;
                        if (x >= 2 && MaintenanceChase.eastState == Node.State.closed)
                            Memory.SetInt("EW_" + (x - 2) + "_" + y + "_State", (int)Node.State.destroyed);
                        return true;
                    case "east":
                        MaintenanceChase.dekkerToFront = true;
                        return true;
                    case "west":
                        MaintenanceChase.dekkerToBack = true;
                        return true;
                }
            }
        }
        // Also reached when the player is not beside the enemy, or the door between them is a
        // blank variant.
        return false;
    }

    /// <summary>
    /// Turns off the previous highlight before lighting the new selection; with nothing selected it
    /// only turns the old one off, and lastSelected keeps pointing at that item.
    /// </summary>
    protected override void HighlightSelection(bool playSound)
    {
        if (this.lastSelected != null)
            this.nodeDict[this.lastSelected].DisableHighlight();
        if (this.selected == null)
            return;
        this.lastSelected = this.selected;
        this.nodeDict[this.selected].Highlight();
    }

    /// <summary>
    /// Lays out a new maze in Memory: the enemy at (0, 0), border doors as blank variants, and
    /// inner doors open with about an 80% chance and closed otherwise. The player's cell is then
    /// sealed: its east, west and south doors become blank and its north door closed, leaving that
    /// door as its only way out.
    /// </summary>
    public static void Generate()
    {
        Memory.SetInt(MaintenanceChase.enemyString + "X", 0);
        Memory.SetInt(MaintenanceChase.enemyString + "Y", 0);
        int playerX = -1;
        int playerY = -1;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out playerX);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out playerY);
        for (int y = -1; y < MaintenanceChase.height; ++y)
        {
            for (int x = -1; x < MaintenanceChase.width; ++x)
            {
                if (x >= 0 && x < MaintenanceChase.width)
                {
                    if (y == -1)
                        Memory.SetInt("NS_" + x + "_" + y + "_State", (int)Node.State.blank_n);
                    else if (y == MaintenanceChase.height - 1)
                        Memory.SetInt("NS_" + x + "_" + y + "_State", (int)Node.State.blank_s);
                    else
                    {
                        float emptyChance = UnityEngine.Random.value;
                        if (emptyChance < 0.2f && MaintenanceChase.allowEmptyInterior)
                            Memory.SetInt("NS_" + x + "_" + y + "_State", (int)Node.State.blank);
                        else
                            Memory.SetInt("NS_" + x + "_" + y + "_State", (UnityEngine.Random.value > 0.2f || y == playerY && x == playerX || y == 0 && x == 0) && !MaintenanceChase.allClosed ? (int)Node.State.open : (int)Node.State.closed);
                    }
                    int state = Memory.GetInt("NS_" + x + "_" + y + "_State");
                    // The string mirror is "blank" for every blank variant (enum values 0 to 4,
                    // all below open) and the state name otherwise.
                    Memory.SetString("$NS_" + x + "_" + y + "_State", state < (int)Node.State.open ? "blank" : ((Node.State)state).ToString());
                }
                if (y >= 0 && y < MaintenanceChase.height)
                {
                    if (x == -1)
                        Memory.SetInt("EW_" + x + "_" + y + "_State", (int)Node.State.blank_e);
                    else if (x == MaintenanceChase.width - 1)
                        Memory.SetInt("EW_" + x + "_" + y + "_State", (int)Node.State.blank_w);
                    else
                    {
                        float emptyChance = UnityEngine.Random.value;
                        if (emptyChance < 0.2f && MaintenanceChase.allowEmptyInterior)
                            Memory.SetInt("EW_" + x + "_" + y + "_State", (int)Node.State.blank);
                        else
                            Memory.SetInt("EW_" + x + "_" + y + "_State", UnityEngine.Random.value > 0.2f && (x != 0 || y != 0) && !MaintenanceChase.allClosed ? (int)Node.State.open : (int)Node.State.closed);
                    }
                    int state = Memory.GetInt("EW_" + x + "_" + y + "_State");
                    Memory.SetString("$EW_" + x + "_" + y + "_State", state < (int)Node.State.open ? "blank" : ((Node.State)state).ToString());
                }
            }
        }
        // These writes come after the loops so that they override whatever the loops wrote for the
        // player's cell.
        Memory.SetInt("EW_" + (playerX - 1) + "_" + playerY + "_State", (int)Node.State.blank_e);
        Memory.SetString("$EW_" + (playerX - 1) + "_" + playerY + "_State", "blank");
        Memory.SetInt("EW_" + playerX + "_" + playerY + "_State", (int)Node.State.blank_w);
        Memory.SetString("$EW_" + playerX + "_" + playerY + "_State", "blank");
        Memory.SetInt("NS_" + playerX + "_" + (playerY - 1) + "_State", (int)Node.State.blank_s);
        Memory.SetString("$NS_" + playerX + "_" + (playerY - 1) + "_State", "blank");
        Memory.SetInt("NS_" + playerX + "_" + playerY + "_State", (int)Node.State.closed);
        Memory.SetString("$NS_" + playerX + "_" + playerY + "_State", Node.State.closed.ToString());
    }

    [Serializable]
    public class Hub
    {
        public Node north;
        public Node south;
        public Node east;
        public Node west;
    }

    /// <summary>
    /// A door's view and model: its sprite, current state, grid position and, when bound, the
    /// Memory key its state is saved under; a node with no key only animates.
    /// </summary>
    public class Node
    {
        public RagePixelSprite sprite;
        private State state;
        public Vector2 pos;
        public string stateString = string.Empty;

        /// <summary>
        /// Plays the animation named after the state, then, if a key is bound, saves the state as
        /// an int and as a string that reads "blank" for every blank variant.
        /// </summary>
        public void SetState(State newState)
        {
            this.state = newState;
            this.sprite.PlayNamedAnimation(this.state.ToString());
            if (this.stateString == string.Empty)
                return;
            Memory.SetInt(this.stateString, (int)newState);
            Memory.SetString("$" + this.stateString, newState < State.open ? "blank" : newState.ToString());
        }

        /// <summary>
        /// Binds the key and passes the saved int to SetState, so loading also writes the same
        /// values back to Memory.
        /// </summary>
        public void SetStateString(string _stateString)
        {
            this.stateString = _stateString;
            this.SetState((State)Memory.GetInt(this.stateString));
        }

        public State GetState() => this.state;

        /// <summary>
        /// Shows the child named highlight and plays selectDestroyed for a destroyed door, or
        /// select otherwise.
        /// </summary>
        public void Highlight()
        {
            GameObject gameObject = this.sprite.transform.FindChild("highlight").gameObject;
            RagePixelSprite component = gameObject.GetComponent<RagePixelSprite>();
            gameObject.SetActive(true);
            if (this.state == State.destroyed)
                component.PlayNamedAnimation("selectDestroyed");
            else
                component.PlayNamedAnimation("select");
        }

        public void DisableHighlight() => this.sprite.transform.FindChild("highlight").gameObject.SetActive(false);

        /// <summary>
        /// The int values are what Memory stores, and comparisons against open pick out the five
        /// blank variants, so the order of the members must not change.
        /// </summary>
        public enum State
        {
            blank,
            blank_n,
            blank_s,
            blank_w,
            blank_e,
            open,
            closed,
            locked,
            destroyed,
        }
    }
}
