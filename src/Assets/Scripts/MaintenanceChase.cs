using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MaintenanceChase : SetMenu
{
    public bool takeInput = true;
    public Dictionary<SetMenuItem, Node> nodeDict = new Dictionary<SetMenuItem, Node>();
    public Dictionary<Node, SetMenuItem> smiDict = new Dictionary<Node, SetMenuItem>();
    public Dictionary<string, SetMenuItem> nodeReference = new Dictionary<string, SetMenuItem>();
    public GameObject hub;
    public GameObject nsNode;
    public GameObject ewNode;
    public RagePixelSprite background;
    public int xSpacing;
    public int ySpacing;
    public Vector3 nsNodeOffset;
    public Vector3 ewNodeOffset;
    public Vector3 backgroundOffset;
    public static bool allowEmptyInterior = false;
    public static bool allClosed = false;
    public static bool beeline = false;
    public static string enemyString = "DekkerPosition";
    public static List<string> movesThisTurn;
    public static List<Vector2> dekkerPositions = new List<Vector2>();
    public static int width = 5;
    public static int height = 5;
    public static int playerMoves = 2;
    public static MaintenanceChase activeMenu = null;
    public static Action onPlayerMoves;
    public static Action onPlayerCellAffected;
    public static Action onPlayerCellBlocked;
    public static Action dekkerFront;
    public static Action dekkerLeft;
    public static Action dekkerRight;
    public static Action dekkerBack;
    public static Action dekkerMove;
    public static Node.State eastState;
    public static Node.State westState;
    public static Node.State northState;
    public static Node.State southState;
    public static bool dekkerToFront = false;
    public static bool dekkerToLeft = false;
    public static bool dekkerToRight = false;
    public static bool dekkerToBack = false;
    public static bool dekkerDestroyedServer = false;
    public SetMenuItem playerNode;
    private static int extraMoves;

    public static void Clear()
    {
        beeline = false;
        List<Vector2> list1 = dekkerPositions;
        if (list1 != null)
            list1.Clear();
        List<string> list2 = movesThisTurn;
        if (list2 != null)
            list2.Clear();
        List<Vector2> list3 = dekkerPositions;
        if (list3 != null)
            list3.Clear();
        Memory.SetString("$dekkerDoorExplosion", "false");
    }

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

    private IEnumerator UpdateEnemyRoutine(int times)
    {
        extraMoves = 0;
        while (times + extraMoves > 0)
        {
            this.Display(false);
            yield return new WaitForSeconds(0.4f);
            if (!MaintenanceChase.CheckEnemyToPlayerPosition())
            {
                DestroyChildren();
                MaintenanceChase.UpdateEnemyPosition();
                this.Display(false);
            }
            if (MaintenanceChase.dekkerDestroyedServer)
            {
                MaintenanceChase.dekkerDestroyedServer = false;
                AudioManager.Instance.PlaySound("SingleServerClose", 0.6f, false, 0.0f, 0.0f, false, 0.0f, 0.0f, string.Empty, 0.0f, -1f);
            }
            yield return new WaitForSeconds(extraMoves == 0 ? 1f : 1f / extraMoves);
            this.DestroyChildren();
            bool waitingForDialog = false;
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
                if (MaintenanceChase.dekkerFront != null)
                {
                    waitingForDialog = true;
                    this.gameObject.SetActive(false);
                    DialogManager.getInstance().dialogTypewriter.onFinishCallback = () =>
                    {
                        waitingForDialog = false;
                        this.gameObject.SetActive(true);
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
        Complete();
    }

    public static void UpdateEnemyPositionValues(int x, int y)
    {
        Memory.SetInt(enemyString + "X", x);
        Memory.SetInt(enemyString + "Y", y);
        Memory.SetString("$" + enemyString + "X_string", x.ToString());
        Memory.SetString("$" + enemyString + "Y_string", y.ToString());
    }

    public void MoveEnemyToPlayer()
    {
        List<Vector2> dekkerPositions = MaintenanceChase.dekkerPositions;
        if (dekkerPositions != null)
            dekkerPositions.Clear();
        MaintenanceChase.beeline = false;
        int x = 0;
        int y = 0;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out x);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out y);
        MaintenanceChase.UpdateEnemyPositionValues(x, y);
        AudioManager.Instance.playMusic("DekkerChase3", 0.4f, 1f, true, true, false, false, false);
    }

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
            SetMenuItem next = this.Selected;
            if (this.Selected != null)
            {
                if (inputEvent.HasFlag(InputFlag.SELECT))
                {
                    this.dpad = true;
                    this.TriggerSelected();
                }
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
                this.Selected = this.playerNode;
            }
            if (this.Selected == null)
            {
                this.HighlightSelection(true);
                if (this.CheckMenuLinks(inputEvent))
                    return;
                if (next == null)
                {
                    if (this.menuItems.Count == 0)
                        return;
                    next = this.playerNode;
                }
                this.Selected = next;
                this.HighlightSelection(false);
            }
            else
            {
                if (this.Selected == next)
                    return;
                this.Selected.triggered = false;
                this.HighlightSelection(true);
            }
        }
    }

    public void Display(bool buildMenu = true)
    {
        this.smiDict.Clear();
        this.nodeDict.Clear();
        this.nodeReference.Clear();
        this.gameObject.SetActive(true);
        int x = Memory.GetInt(MaintenanceChase.enemyString + "X");
        int y = Memory.GetInt(MaintenanceChase.enemyString + "Y");
        int result1 = 0;
        int result2 = 0;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out result1);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out result2);
        string str = Memory.GetString("$PlayerOrientation");
        bool flag1 = Memory.GetString("$chaseStarted") == "true";
        this.background.transform.localPosition = this.backgroundOffset;
        this.background.SetSize(this.ySpacing * MaintenanceChase.height - (int)this.backgroundOffset.y, this.xSpacing * MaintenanceChase.width - (int)this.backgroundOffset.x);
        this.selected = (SetMenuItem)null;
        for (int index1 = -1; index1 < MaintenanceChase.height; ++index1)
        {
            for (int index2 = -1; index2 < MaintenanceChase.width; ++index2)
            {
                if (index1 >= 0 && index2 >= 0 || index1 == -1 && index2 == 2)
                {
                    GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.hub);
                    gameObject.transform.parent = this.background.transform;
                    gameObject.name = "Hub [" + (object)index2 + ", " + (object)index1 + "]";
                    gameObject.transform.localPosition = new Vector3((float)(this.xSpacing * index2), (float)(this.ySpacing * index1 + (flag1 ? 0 : 50)), 0.0f) - this.backgroundOffset;
                    if (index2 == x && index1 == y & flag1)
                        gameObject.transform.FindChild("Enemy").gameObject.SetActive(true);
                    else if (index2 == result1 && index1 == result2)
                        gameObject.transform.FindChild(str).gameObject.SetActive(true);
                }
                if (index2 >= 0 && index2 < MaintenanceChase.width)
                {
                    GameObject go = UnityEngine.Object.Instantiate<GameObject>(this.nsNode);
                    go.transform.parent = this.background.transform;
                    go.transform.localPosition = new Vector3((float)(this.xSpacing * index2), (float)(this.ySpacing * index1 + (flag1 ? 0 : 50)), 0.0f) + this.nsNodeOffset - this.backgroundOffset;
                    go.name = "NS Node [" + (object)index2 + ", " + (object)index1 + "]";
                    Node node = new Node();
                    node.sprite = go.GetComponent<RagePixelSprite>();
                    node.SetStateString("NS_" + (object)index2 + "_" + (object)index1 + "_State");
                    node.pos = new Vector2((float)index2, (float)index1);
                    SetMenuItem setMenuItem = (SetMenuItem)null;
                    if (!node.GetState().ToString().Contains("blank") && node.GetState() != Node.State.locked)
                        setMenuItem = this.AddNodeToSetMenu(node);
                    if (index2 == result1 && (index1 == result2 || index1 == result2 - 1) && this.selected == null)
                        this.selected = setMenuItem;
                    if (setMenuItem != null)
                        this.nodeReference.Add(go.name, setMenuItem);
                }
                if (index1 >= 0 && index1 < MaintenanceChase.height || index1 == -1 && (index2 == 2 || index2 == 1))
                {
                    GameObject go = UnityEngine.Object.Instantiate<GameObject>(this.ewNode);
                    go.transform.parent = this.background.transform;
                    go.transform.localPosition = new Vector3((float)(this.xSpacing * index2), (float)(this.ySpacing * index1 + (flag1 ? 0 : 50)), 0.0f) + this.ewNodeOffset - this.backgroundOffset;
                    go.name = "EW Node [" + (object)index2 + ", " + (object)index1 + "]";
                    Node node = new Node();
                    node.sprite = go.GetComponent<RagePixelSprite>();
                    node.SetStateString("EW_" + (object)index2 + "_" + (object)index1 + "_State");
                    node.pos = new Vector2((float)index2, (float)index1);
                    SetMenuItem setMenuItem = (SetMenuItem)null;
                    if (!node.GetState().ToString().Contains("blank"))
                        setMenuItem = this.AddNodeToSetMenu(node);
                    if ((index2 == result1 || index2 == result1 - 1) && index1 == result2 && this.selected == null)
                        this.selected = setMenuItem;
                    if (setMenuItem != null)
                        this.nodeReference.Add(go.name, setMenuItem);
                }
                this.playerNode = this.selected;
            }
        }
        if (!flag1)
        {
            int x1 = 2;
            for (int y1 = -4; y1 < -1; ++y1)
            {
                GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.hub);
                gameObject.transform.parent = this.background.transform;
                gameObject.name = "Hub [" + (object)x1 + ", " + (object)y1 + "]";
                gameObject.transform.localPosition = new Vector3((float)(this.xSpacing * x1), (float)(this.ySpacing * y1 + (flag1 ? 0 : 50)), 0.0f) - this.backgroundOffset;
                if (y1 == -2)
                    gameObject.transform.FindChild("Friends").gameObject.SetActive(true);
                GameObject go1 = UnityEngine.Object.Instantiate<GameObject>(this.nsNode);
                go1.transform.parent = this.background.transform;
                go1.transform.localPosition = new Vector3((float)(this.xSpacing * x1), (float)(this.ySpacing * y1 + (flag1 ? 0 : 50)), 0.0f) + this.nsNodeOffset - this.backgroundOffset;
                go1.name = "NS Node [" + (object)x1 + ", " + (object)y1 + "]";
                new Node() { sprite = go1.GetComponent<RagePixelSprite>() }.SetState(Node.State.locked);
                GameObject go2 = UnityEngine.Object.Instantiate<GameObject>(this.ewNode);
                go2.transform.parent = this.background.transform;
                go2.transform.localPosition = new Vector3((float)(this.xSpacing * (x1 - 1)), (float)(this.ySpacing * y1 + (flag1 ? 0 : 50)), 0.0f) + this.ewNodeOffset - this.backgroundOffset;
                go2.name = "EW Node [" + (object)x1 + ", " + (object)y1 + "]";
                new Node() { sprite = go2.GetComponent<RagePixelSprite>() }.SetState(Node.State.blank_e);
                GameObject go3 = UnityEngine.Object.Instantiate<GameObject>(this.ewNode);
                go3.transform.parent = this.background.transform;
                go3.transform.localPosition = new Vector3((float)(this.xSpacing * x1), (float)(this.ySpacing * y1 + (flag1 ? 0 : 50)), 0.0f) + this.ewNodeOffset - this.backgroundOffset;
                go3.name = "EW Node [" + (object)x1 + ", " + (object)y1 + "]";
                new Node() { sprite = go3.GetComponent<RagePixelSprite>() }.SetState(Node.State.blank_w);
            }
        }
        if (!buildMenu)
            return;
        this.BuildNeighbors();
    }

    private SetMenuItem AddNodeToSetMenu(Node node)
    {
        GameObject gameObject = node.sprite.gameObject;
        SetMenuItem key = new SetMenuItem();
        key.item = gameObject;
        this.nodeDict.Add(key, node);
        this.smiDict.Add(node, key);
        CursorCollider cursorCollider = gameObject.GetComponent<CursorCollider>();
        if ((UnityEngine.Object)cursorCollider == (UnityEngine.Object)null)
        {
            BoxCollider2D component = gameObject.GetComponent<BoxCollider2D>();
            cursorCollider = gameObject.AddComponent<CursorCollider>();
            cursorCollider.Colliders.Add(component);
        }
        cursorCollider.triggerOnHold = true;
        cursorCollider.activeRegion = this.activeRegion;
        cursorCollider.OnMouseEnter = (Action<GameObject>)(enteredObject =>
        {
            if (!this.takeInput || !this.Enabled && !this.HasEnabledLink())
                return;
            if (!this.Enabled)
                MenuManager.PushMenuNextFrame(this);
            this.dpad = false;
            foreach (SetMenuItem menuItem in this.menuItems)
            {
                if ((UnityEngine.Object)menuItem.item == (UnityEngine.Object)enteredObject)
                {
                    if (this.Selected != null && menuItem != null && this.Selected.item.transform.position.z < menuItem.item.transform.position.z && (bool)this.Selected.item.GetComponent<CursorCollider>().HasMouseOver())
                        break;
                    this.Selected = menuItem;
                    this.HighlightSelection(true);
                    break;
                }
            }
        });
        cursorCollider.OnMouseExit = (Action<GameObject>)(exitedObject =>
        {
            if (!this.takeInput || this.Selected == null)
                return;
            this.Selected.triggered = false;
            this.dpad = false;
            if ((UnityEngine.Object)this.Selected.item != (UnityEngine.Object)exitedObject || !this.Enabled && !this.HasEnabledLink())
                return;
            this.Selected = (SetMenuItem)null;
            this.HighlightSelection(true);
            float num = float.MaxValue;
            foreach (SetMenuItem menuItem in this.menuItems)
            {
                if ((bool)(UnityEngine.Object)menuItem.item.GetComponent<CursorCollider>() && (bool)menuItem.item.GetComponent<CursorCollider>().HasMouseOver())
                {
                    if ((double)num > (double)menuItem.item.transform.localPosition.z)
                    {
                        num = menuItem.item.transform.localPosition.z;
                        this.Selected = menuItem;
                    }
                }
            }
            if (this.Selected != null)
            {
                if (this.rollover)
                {
                    SetTag component = this.selected.item.GetComponent<SetTag>();
                    if ((UnityEngine.Object)component != (UnityEngine.Object)null)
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
        });
        cursorCollider.OnMouseClick = (Action<GameObject>)(clickedObject =>
        {
            if (!this.takeInput || this.Selected == null || !((UnityEngine.Object)this.Selected.item != (UnityEngine.Object)null) || !((UnityEngine.Object)clickedObject == (UnityEngine.Object)this.Selected.item) || !this.Enabled && !this.HasEnabledLink() || this.Selected.triggered && (DialogManager.getInstance().dialogTypewriter.typing || DialogManager.getInstance().dialogTypewriter.Text.Trim().Length != 0))
                return;
            this.TriggerSelected();
            if ((UnityEngine.Object)DialogManager.getInstance().dialogTypewriter == (UnityEngine.Object)null)
                return;
            DialogManager.getInstance().dialogTypewriter.ignoreNextSet = false;
        });
        this.menuItems.Add(key);
        return key;
    }

    public void BuildNeighbors()
    {
        using (List<SetMenuItem>.Enumerator enumerator = this.menuItems.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                SetMenuItem current = enumerator.Current;
                Node node1 = this.nodeDict[current];
                if (current.item.name.StartsWith("NS"))
                {
                    string key1 = "EW Node [" + (object)node1.pos.x + ", " + (object)(float)((double)node1.pos.y + 1.0) + "]";
                    string key2 = "EW Node [" + (object)node1.pos.x + ", " + (object)node1.pos.y + "]";
                    string key3 = "EW Node [" + (object)(float)((double)node1.pos.x - 1.0) + ", " + (object)(float)((double)node1.pos.y + 1.0) + "]";
                    string key4 = "EW Node [" + (object)node1.pos.x + ", " + (object)(float)((double)node1.pos.y + 1.0) + "]";
                    string key5 = "NS Node [" + (object)node1.pos.x + ", " + (object)(float)((double)node1.pos.y + 1.0) + "]";
                    string key6 = "NS Node [" + (object)node1.pos.x + ", " + (object)(float)((double)node1.pos.y - 1.0) + "]";
                    string key7 = "NS Node [" + (object)(float)((double)node1.pos.x - 1.0) + ", " + (object)node1.pos.y + "]";
                    string key8 = "NS Node [" + (object)(float)((double)node1.pos.x + 1.0) + ", " + (object)node1.pos.y + "]";
                    if (this.nodeReference.ContainsKey(key1))
                    {
                        current.up = this.nodeReference[key1];
                        current.up.down = current;
                    }
                    else if (this.nodeReference.ContainsKey(key5))
                    {
                        current.up = this.nodeReference[key5];
                        current.up.down = current;
                    }
                    if (this.nodeReference.ContainsKey(key2))
                    {
                        current.down = this.nodeReference[key2];
                        current.down.up = current;
                    }
                    else if (this.nodeReference.ContainsKey(key6))
                    {
                        current.down = this.nodeReference[key6];
                        current.down.up = current;
                    }
                    if (this.nodeReference.ContainsKey(key4))
                    {
                        current.right = this.nodeReference[key4];
                        current.right.left = current;
                    }
                    else if (this.nodeReference.ContainsKey(key8))
                    {
                        current.right = this.nodeReference[key8];
                        current.right.left = current;
                    }
                    if (this.nodeReference.ContainsKey(key3))
                    {
                        current.left = this.nodeReference[key3];
                        current.left.right = current;
                    }
                    else if (this.nodeReference.ContainsKey(key7))
                    {
                        current.left = this.nodeReference[key7];
                        current.left.right = current;
                    }
                }
                else if (current.item.name.StartsWith("EW") && (double)node1.pos.y == 0.0)
                {
                    string key1 = "EW Node [" + (object)(float)((double)node1.pos.x - 1.0) + ", " + (object)node1.pos.y + "]";
                    string key2 = "EW Node [" + (object)(float)((double)node1.pos.x + 1.0) + ", " + (object)node1.pos.y + "]";
                    if (this.nodeReference.ContainsKey(key2))
                    {
                        current.right = this.nodeReference[key2];
                        current.right.left = current;
                    }
                    if (this.nodeReference.ContainsKey(key1))
                    {
                        current.left = this.nodeReference[key1];
                        current.left.right = current;
                    }
                }
            }
        }
        this.menuItems.Sort((IComparer<SetMenuItem>)new SetMenuSorter());
        if (this.menuItems.Count == 0 && !this.useInteractionMenu)
            return;
        if (this.Selected != null)
        {
            GameObject currentlySelectedGameObject = this.Selected.item;
            this.Selected = (SetMenuItem)null;
            using (List<SetMenuItem>.Enumerator enumerator = this.menuItems.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SetMenuItem current = enumerator.Current;
                    if ((UnityEngine.Object)current.item == (UnityEngine.Object)currentlySelectedGameObject)
                    {
                        this.Selected = current;
                        break;
                    }
                }
            }
        }
    }

    protected void DestroyChildren()
    {
        foreach (Transform obj in this.background.transform)
            UnityEngine.Object.Destroy((UnityEngine.Object)obj.gameObject);
    }

    protected void Complete()
    {
        this.DestroyChildren();
        MenuManager.PopMenuIf(this);
        MaintenanceChase.activeMenu = (MaintenanceChase)null;
        UnityEngine.Object.Destroy((UnityEngine.Object)this.gameObject);
        List<string> movesThisTurn = MaintenanceChase.movesThisTurn;
        if (movesThisTurn == null)
            return;
        movesThisTurn.Clear();
    }

    protected override void TriggerSelected()
    {
        Node node1 = this.nodeDict[this.selected];
        if (node1.GetState() == Node.State.destroyed)
        {
            AudioManager.Instance.PlaySound("Error");
        }
        else
        {
            int result1 = -1;
            int result2 = -1;
            int.TryParse(Memory.GetString("$PlayerPositionX"), out result1);
            int.TryParse(Memory.GetString("$PlayerPositionY"), out result2);
            bool flag = Memory.GetString("$chaseStarted").Equals("true");
            bool canGoBack = node1.stateString == "EW_" + (object)result1 + "_" + (object)result2 + "_State" || node1.stateString == "NS_" + (object)result1 + "_" + (object)result2 + "_State" || node1.stateString == "EW_" + (object)(result1 - 1) + "_" + (object)result2 + "_State" || node1.stateString == "NS_" + (object)result1 + "_" + (object)(result2 - 1) + "_State";
            if (!canGoBack && !flag && MaintenanceChase.onPlayerCellBlocked != null)
            {
                MaintenanceChase.onPlayerCellBlocked();
            }
            else
            {
                switch (node1.GetState())
                {
                    case Node.State.closed:
                        node1.SetState(Node.State.open);
                        break;
                    case Node.State.open:
                        if (canGoBack)
                        {
                            int result3 = -1;
                            int.TryParse(Memory.GetString("$PlayerSpaces"), out result3);
                            if (result3 <= 1 && MaintenanceChase.onPlayerCellBlocked != null)
                            {
                                MaintenanceChase.onPlayerCellBlocked();
                                return;
                            }
                        }
                        node1.SetState(Node.State.closed);
                        break;
                }
                if (MaintenanceChase.movesThisTurn == null)
                    MaintenanceChase.movesThisTurn = new List<string>();
                if (!MaintenanceChase.movesThisTurn.Contains(node1.stateString))
                    MaintenanceChase.movesThisTurn.Add(node1.stateString);
                else
                    MaintenanceChase.movesThisTurn.Remove(node1.stateString);
                if (MaintenanceChase.onPlayerCellAffected != null && canGoBack)
                {
                    this.gameObject.SetActive(false);
                    DialogManager.getInstance().dialogTypewriter.onFinishCallback = () =>
                    {
                        if (flag && MaintenanceChase.movesThisTurn.Count < MaintenanceChase.playerMoves)
                        {
                            this.gameObject.SetActive(true);
                        }
                        else
                        {
                            if (!flag)
                            {
                                Memory.SetInt("NS_" + (object)result1 + "_" + (object)result2 + "_State", 7);
                                Memory.SetString("$NS_" + (object)result1 + "_" + (object)result2 + "_State", "blank", true);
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

    private static void UpdateEnemyPosition()
    {
        int x = Memory.GetInt(MaintenanceChase.enemyString + "X");
        int y = Memory.GetInt(MaintenanceChase.enemyString + "Y");
        int result1 = -1;
        int result2 = -1;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out result1);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out result2);
        int num = Mathf.Abs(x - result1) + Mathf.Abs(y - result2);
        MaintenanceChase.dekkerPositions.Add(new Vector2((float)x, (float)y));
        List<Vector2> vector2List1 = new List<Vector2>();
        List<Vector2> vector2List2 = new List<Vector2>();
        Dictionary<Vector2, Node.State> dictionary = new Dictionary<Vector2, Node.State>();
        if (x < MaintenanceChase.width - 1)
        {
            MaintenanceChase.eastState = (Node.State)Memory.GetInt("EW_" + (object)x + "_" + (object)y + "_State");
            Vector2 key = new Vector2(x + 1, (float)y);
            dictionary.Add(key, MaintenanceChase.eastState);
            if (!MaintenanceChase.beeline || (double)Mathf.Abs(key.x - (float)result1) + (double)Mathf.Abs(key.y - (float)result2) < (double)num)
            {
                switch (MaintenanceChase.eastState)
                {
                    case Node.State.open:
                    case Node.State.destroyed:
                        vector2List1.Add(key);
                        break;
                    case Node.State.closed:
                        vector2List2.Add(key);
                        break;
                }
            }
        }
        if (x > 0)
        {
            MaintenanceChase.westState = (Node.State)Memory.GetInt("EW_" + (object)(x - 1) + "_" + (object)y + "_State");
            Vector2 key = new Vector2(x - 1, (float)y);
            dictionary.Add(key, MaintenanceChase.westState);
            if (!MaintenanceChase.beeline || (double)Mathf.Abs(key.x - (float)result1) + (double)Mathf.Abs(key.y - (float)result2) < (double)num)
            {
                switch (MaintenanceChase.westState)
                {
                    case Node.State.open:
                    case Node.State.destroyed:
                        vector2List1.Add(key);
                        break;
                    case Node.State.closed:
                        vector2List2.Add(key);
                        break;
                }
            }
        }
        if (y < MaintenanceChase.height - 1)
        {
            MaintenanceChase.northState = (Node.State)Memory.GetInt("NS_" + (object)x + "_" + (object)y + "_State");
            Vector2 key = new Vector2((float)x, (float)(y + 1));
            dictionary.Add(key, MaintenanceChase.northState);
            if (!MaintenanceChase.beeline || (double)Mathf.Abs(key.x - (float)result1) + (double)Mathf.Abs(key.y - (float)result2) < (double)num)
            {
                switch (MaintenanceChase.northState)
                {
                    case Node.State.open:
                    case Node.State.destroyed:
                        vector2List1.Add(key);
                        break;
                    case Node.State.closed:
                        vector2List2.Add(key);
                        break;
                }
            }
        }
        if (y > 0)
        {
            MaintenanceChase.southState = (Node.State)Memory.GetInt("NS_" + (object)x + "_" + (object)(y - 1) + "_State");
            Vector2 key = new Vector2((float)x, (float)(y - 1));
            dictionary.Add(key, MaintenanceChase.southState);
            if (!MaintenanceChase.beeline || (double)Mathf.Abs(key.x - (float)result1) + (double)Mathf.Abs(key.y - (float)result2) < (double)num)
            {
                switch (MaintenanceChase.southState)
                {
                    case Node.State.open:
                    case Node.State.destroyed:
                        vector2List1.Add(key);
                        break;
                    case Node.State.closed:
                        vector2List2.Add(key);
                        break;
                }
            }
        }
        for (int index = 0; index < vector2List1.Count; ++index)
        {
            if (MaintenanceChase.dekkerPositions.Contains(vector2List1[index]))
            {
                vector2List1.RemoveAt(index);
                --index;
            }
        }
        if (vector2List1.Count == 0 && vector2List2.Count == 0)
        {
            // Only a trail to forget or a beeline to drop opens another way; walled in, he stays.
            List<Vector2> dekkerPositions = MaintenanceChase.dekkerPositions;
            bool retry = dekkerPositions.Count > 1 || MaintenanceChase.beeline;
            MaintenanceChase.beeline = dekkerPositions.Count > 1 && (MaintenanceChase.beeline || (double)UnityEngine.Random.value > 0.5);
            if (dekkerPositions != null)
                dekkerPositions.Clear();
            if (retry)
                MaintenanceChase.UpdateEnemyPosition();
        }
        else if (vector2List1.Count > 0)
        {
            Vector2 vector2 = vector2List1[(int)((double)UnityEngine.Random.value * 1000.0) % vector2List1.Count];
            if (dictionary[vector2] == Node.State.destroyed)
                ++MaintenanceChase.extraMoves;
            MaintenanceChase.UpdateEnemyPositionValues((int)vector2.x, (int)vector2.y);
        }
        else
        {
            MaintenanceChase.dekkerPositions.Add(new Vector2((float)x, (float)y));
            Vector2 vector2 = vector2List2[(int)((double)UnityEngine.Random.value * 1000.0) % vector2List2.Count];
            MaintenanceChase.dekkerDestroyedServer = true;
            MaintenanceChase.UpdateEnemyPositionValues((int)vector2.x, (int)vector2.y);
            if ((double)vector2.y > (double)y)
            {
                Memory.SetInt("NS_" + (object)x + "_" + (object)y + "_State", 8);
                ++MaintenanceChase.extraMoves;
            }
            else if ((double)vector2.y < (double)y)
            {
                Memory.SetInt("NS_" + (object)x + "_" + (object)(y - 1) + "_State", 8);
                ++MaintenanceChase.extraMoves;
            }
            else if ((double)vector2.x > (double)x)
            {
                Memory.SetInt("EW_" + (object)x + "_" + (object)y + "_State", 8);
                ++MaintenanceChase.extraMoves;
            }
            else
            {
                Memory.SetInt("EW_" + (object)(x - 1) + "_" + (object)y + "_State", 8);
                ++MaintenanceChase.extraMoves;
            }
        }
        MaintenanceChase.CheckEnemyToPlayerPosition();
    }

    private static bool CheckEnemyToPlayerPosition()
    {
        int x = Memory.GetInt(MaintenanceChase.enemyString + "X");
        int y = Memory.GetInt(MaintenanceChase.enemyString + "Y");
        if (x < MaintenanceChase.width - 1)
            MaintenanceChase.eastState = (Node.State)Memory.GetInt("EW_" + (object)x + "_" + (object)y + "_State");
        if (x > 0)
            MaintenanceChase.westState = (Node.State)Memory.GetInt("EW_" + (object)(x - 1) + "_" + (object)y + "_State");
        if (y < MaintenanceChase.height - 1)
            MaintenanceChase.northState = (Node.State)Memory.GetInt("NS_" + (object)x + "_" + (object)y + "_State");
        if (y > 0)
            MaintenanceChase.southState = (Node.State)Memory.GetInt("NS_" + (object)x + "_" + (object)(y - 1) + "_State");
        int result1 = -1;
        int result2 = -1;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out result1);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out result2);
        string str = Memory.GetString("$PlayerOrientation");
        int num = Mathf.Abs(x - result1) + Mathf.Abs(y - result2);
        if (num <= 3)
            AudioManager.Instance.playMusic("DekkerChase2", 0.4f, 1f, true, true, false, false, false);
        else
            AudioManager.Instance.playMusic("DekkerChase1", 0.5f, 1f, true, true, false, false, false);
        if (result1 == x)
        {
            if (y - result2 == 1 && !MaintenanceChase.southState.ToString().Contains("blank"))
            {
                if (MaintenanceChase.southState == Node.State.closed)
                {
                    Memory.SetInt("NS_" + (object)x + "_" + (object)(y - 1) + "_State", 8);
                    Memory.SetString("$dekkerDoorExplosion", "true");
                }
                switch (str)
                {
                    case "north":
                        MaintenanceChase.dekkerToFront = true;
                        return true;
                    case "south":
                        MaintenanceChase.dekkerToBack = true;
                        return true;
                    case "east":
                        MaintenanceChase.dekkerToLeft = true;
                        if (y >= 2 && MaintenanceChase.northState == Node.State.closed)
                            Memory.SetInt("NS_" + (object)x + "_" + (object)(y - 2) + "_State", 8);
                        return true;
                    case "west":
                        MaintenanceChase.dekkerToRight = true;
                        if (y >= 2 && MaintenanceChase.northState == Node.State.closed)
                            Memory.SetInt("NS_" + (object)x + "_" + (object)(y - 2) + "_State", 8);
                        return true;
                }
            }
            else if (y - result2 == -1 && !MaintenanceChase.northState.ToString().Contains("blank"))
            {
                if (MaintenanceChase.northState == Node.State.closed)
                {
                    Memory.SetInt("NS_" + (object)x + "_" + (object)y + "_State", 8);
                    Memory.SetString("$dekkerDoorExplosion", "true");
                }
                switch (str)
                {
                    case "north":
                        MaintenanceChase.dekkerToBack = true;
                        return true;
                    case "south":
                        MaintenanceChase.dekkerToFront = true;
                        return true;
                    case "east":
                        MaintenanceChase.dekkerToRight = true;
                        if (y < MaintenanceChase.height - 2 && MaintenanceChase.southState == Node.State.closed)
                            Memory.SetInt("NS_" + (object)x + "_" + (object)(y + 1) + "_State", 8);
                        return true;
                    case "west":
                        MaintenanceChase.dekkerToLeft = true;
                        if (y < MaintenanceChase.height - 2 && MaintenanceChase.southState == Node.State.closed)
                            Memory.SetInt("NS_" + (object)x + "_" + (object)(y + 1) + "_State", 8);
                        return true;
                }
            }
        }
        else if (result2 == y)
        {
            if (x - result1 == -1 && !MaintenanceChase.eastState.ToString().Contains("blank"))
            {
                if (MaintenanceChase.eastState == Node.State.closed)
                {
                    Memory.SetInt("EW_" + (object)x + "_" + (object)y + "_State", 8);
                    Memory.SetString("$dekkerDoorExplosion", "true");
                }
                switch (str)
                {
                    case "north":
                        MaintenanceChase.dekkerToLeft = true;
                        if (x < MaintenanceChase.width - 2 && MaintenanceChase.westState == Node.State.closed)
                            Memory.SetInt("EW_" + (object)(x + 1) + "_" + (object)y + "_State", 8);
                        return true;
                    case "south":
                        MaintenanceChase.dekkerToRight = true;
                        if (x < MaintenanceChase.width - 2 && MaintenanceChase.westState == Node.State.closed)
                            Memory.SetInt("EW_" + (object)(x + 1) + "_" + (object)y + "_State", 8);
                        return true;
                    case "east":
                        MaintenanceChase.dekkerToBack = true;
                        return true;
                    case "west":
                        MaintenanceChase.dekkerToFront = true;
                        return true;
                }
            }
            else if (x - result1 == 1 && !MaintenanceChase.westState.ToString().Contains("blank"))
            {
                if (MaintenanceChase.westState == Node.State.closed)
                {
                    Memory.SetInt("EW_" + (object)(x - 1) + "_" + (object)y + "_State", 8);
                    Memory.SetString("$dekkerDoorExplosion", "true");
                }
                switch (str)
                {
                    case "north":
                        MaintenanceChase.dekkerToRight = true;
                        if (x >= 2 && MaintenanceChase.eastState == Node.State.closed)
                            Memory.SetInt("EW_" + (object)(x - 2) + "_" + (object)y + "_State", 8);
                        return true;
                    case "south":
                        MaintenanceChase.dekkerToLeft = true;
                        if (x >= 2 && MaintenanceChase.eastState == Node.State.closed)
                            Memory.SetInt("EW_" + (object)(x - 2) + "_" + (object)y + "_State", 8);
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
        return false;
    }

    protected override void HighlightSelection(bool playSound)
    {
        if (this.lastSelected != null)
            this.nodeDict[this.lastSelected].DisableHighlight();
        if (this.selected == null)
            return;
        this.lastSelected = this.selected;
        this.nodeDict[this.selected].Highlight();
    }

    public static void Generate()
    {
        Memory.SetInt(MaintenanceChase.enemyString + "X", 0);
        Memory.SetInt(MaintenanceChase.enemyString + "Y", 0);
        int result1 = -1;
        int result2 = -1;
        int.TryParse(Memory.GetString("$PlayerPositionX"), out result1);
        int.TryParse(Memory.GetString("$PlayerPositionY"), out result2);
        for (int index1 = -1; index1 < MaintenanceChase.height; ++index1)
        {
            for (int index2 = -1; index2 < MaintenanceChase.width; ++index2)
            {
                if (index2 >= 0 && index2 < MaintenanceChase.width)
                {
                    if (index1 == -1)
                        Memory.SetInt("NS_" + (object)index2 + "_" + (object)index1 + "_State", 1);
                    else if (index1 == MaintenanceChase.height - 1)
                        Memory.SetInt("NS_" + (object)index2 + "_" + (object)index1 + "_State", 2);
                    else
                    {
                        float emptyChance = UnityEngine.Random.value;
                        if (emptyChance < 0.2f && MaintenanceChase.allowEmptyInterior)
                            Memory.SetInt("NS_" + (object)index2 + "_" + (object)index1 + "_State", 0);
                        else
                            Memory.SetInt("NS_" + (object)index2 + "_" + (object)index1 + "_State", (UnityEngine.Random.value > 0.2f || index1 == result2 && index2 == result1 || index1 == 0 && index2 == 0) && !MaintenanceChase.allClosed ? 5 : 6);
                    }
                    int num = Memory.GetInt("NS_" + (object)index2 + "_" + (object)index1 + "_State");
                    Memory.SetString("$NS_" + (object)index2 + "_" + (object)index1 + "_State", num < 5 ? "blank" : ((Node.State)num).ToString());
                }
                if (index1 >= 0 && index1 < MaintenanceChase.height)
                {
                    if (index2 == -1)
                        Memory.SetInt("EW_" + (object)index2 + "_" + (object)index1 + "_State", 4);
                    else if (index2 == MaintenanceChase.width - 1)
                        Memory.SetInt("EW_" + (object)index2 + "_" + (object)index1 + "_State", 3);
                    else
                    {
                        float emptyChance = UnityEngine.Random.value;
                        if (emptyChance < 0.2f && MaintenanceChase.allowEmptyInterior)
                            Memory.SetInt("EW_" + (object)index2 + "_" + (object)index1 + "_State", 0);
                        else
                            Memory.SetInt("EW_" + (object)index2 + "_" + (object)index1 + "_State", UnityEngine.Random.value > 0.2f && (index2 != 0 || index1 != 0) && !MaintenanceChase.allClosed ? 5 : 6);
                    }
                    int num = Memory.GetInt("EW_" + (object)index2 + "_" + (object)index1 + "_State");
                    Memory.SetString("$EW_" + (object)index2 + "_" + (object)index1 + "_State", num < 5 ? "blank" : ((Node.State)num).ToString());
                }
            }
        }
        Memory.SetInt("EW_" + (object)(result1 - 1) + "_" + (object)result2 + "_State", 4);
        Memory.SetString("$EW_" + (object)(result1 - 1) + "_" + (object)result2 + "_State", "blank");
        Memory.SetInt("EW_" + (object)result1 + "_" + (object)result2 + "_State", 3);
        Memory.SetString("$EW_" + (object)result1 + "_" + (object)result2 + "_State", "blank");
        Memory.SetInt("NS_" + (object)result1 + "_" + (object)(result2 - 1) + "_State", 2);
        Memory.SetString("$NS_" + (object)result1 + "_" + (object)(result2 - 1) + "_State", "blank");
        Memory.SetInt("NS_" + (object)result1 + "_" + (object)result2 + "_State", 6);
        Memory.SetString("$NS_" + (object)result1 + "_" + (object)result2 + "_State", Node.State.closed.ToString());
    }

    [Serializable]
    public class Hub
    {
        public Node north;
        public Node south;
        public Node east;
        public Node west;
    }

    public class Node
    {
        public RagePixelSprite sprite;
        private State state;
        public Vector2 pos;
        public string stateString = string.Empty;

        public void SetState(State newState)
        {
            this.state = newState;
            this.sprite.PlayNamedAnimation(this.state.ToString());
            if (!(this.stateString != string.Empty))
                return;
            Memory.SetInt(this.stateString, (int)newState);
            Memory.SetString("$" + this.stateString, (int)newState < 5 ? "blank" : newState.ToString());
        }

        public void SetStateString(string _stateString)
        {
            this.stateString = _stateString;
            this.SetState((State)Memory.GetInt(this.stateString));
        }

        public MaintenanceChase.Node.State GetState() => this.state;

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
