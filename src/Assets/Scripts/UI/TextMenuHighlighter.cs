/*
 * Keeps a pool of arrow and backing sprite pairs, one for each text collider of a TextMenu, places
 * each pair beside its line of text, and shows the highlight only on the entry at the highlighted
 * index. Start wires three menu callbacks: a menu update rebuilds the pool, a highlight request
 * rebuilds it and then switches entries on or off, and a clear hides every entry. The pool only
 * grows; entries beyond the current line count are hidden rather than removed. Each Highlight
 * tracks two flags: active means it is assigned to a current line, and enabled means its highlight
 * is showing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


public class TextMenuHighlighter : MonoBehaviour
{
    public TextMenu menu;
    public GameObject arrowPrefab;
    public GameObject backingPrefab;
    public Vector3 arrowOffset;
    public Vector3 arrowShift;
    public Vector3 backingOffset;
    public string arrowAnimation;
    public string arrowStopAnimation;
    public string backingAnimation;
    public string backingStopAnimation;
    public bool hideOnDisable;
    /// <summary>
    /// Created lazily by BuildHighlights, so it stays null until the first update or highlight,
    /// which is why OnCleared and DisableAll check for null.
    /// </summary>
    private List<Highlight> highlights;

    void Start()
    {
        menu.OnUpdateMenu = () => 
        {
            BuildHighlights();
        };
        // BuildHighlights runs first, and SetPosition resets enabled to false. The chosen entry is
        // therefore re-enabled from its freshly computed position, so arrowShift is applied once
        // per highlight and does not pile up.
        menu.OnHighlightIndex = (index) =>
        {
            if (!menu.Enabled) return;
            BuildHighlights();
            for (int i = 0; i < highlights.Count; i++)
            {
                // After a rebuild, the active entries are exactly the leading arrowsNeeded ones,
                // so this break stops at the hidden surplus. An index past that range enables
                // nothing and disables every active entry.
                if (!highlights[i].active) break;
                if (i == index)
                {
                    if (!highlights[i].enabled)
                        highlights[i].Enable();
                }
                else
                {
                    // This runs even on entries that were never enabled, so their stop animations
                    // play on every highlight change.
                    highlights[i].Disable();
                }
            }
        };
        menu.OnCleared = () => 
        {
            if (highlights == null) return;
            foreach (Highlight h in highlights)
            {
                h.Hide();
            }
        };
    }

    private void BuildHighlights()
    {
        if (highlights == null)
        {
            highlights = new List<Highlight>();
        }
        // The three loops share i. Existing entries are repositioned, missing ones are created,
        // and leftovers are hidden. With 5 entries and 3 colliders, entries 0 to 2 are moved and 3
        // to 4 are hidden; with 2 entries and 4 colliders, entries 0 to 1 are moved and 2 to 3 are
        // added.
        int arrowsNeeded = menu.textObject.textColliders.Count;
        int i = 0;
        for (; i < highlights.Count && i < arrowsNeeded; i++)
        {
            highlights[i].SetPosition(menu.textObject.textColliders[i], menu);
        }
        for (; i < arrowsNeeded; i++)
        {
            highlights.Add(new Highlight(menu, arrowAnimation, arrowStopAnimation, backingAnimation, backingStopAnimation, arrowOffset, arrowShift, backingOffset, arrowPrefab, backingPrefab, menu.textObject.textColliders[i], hideOnDisable));
        }
        for (; i < highlights.Count; i++)
        {
            highlights[i].Hide();
        }
    }

    public void DisableAll()
    {
        if (highlights != null)
        {
            foreach (Highlight h in highlights)
            {
                // Hidden entries are skipped here, since Hide has already cleared active.
                if (h.active) h.Disable();
            }
        }
    }

    [Serializable]
    public class Highlight
    {
        public bool active;
        public bool enabled;
        RagePixelSprite arrow;
        RagePixelSprite backing;
        Vector3 arrowOffset;
        Vector3 arrowShift;
        Vector3 backingOffset;
        string arrowAnimation;
        string arrowStopAnimation;
        string backingAnimation;
        string backingStopAnimation;
        bool hideOnDisable;

        /// <summary>
        /// The prefab instances start inactive and stay unparented until SetPosition attaches them
        /// to the menu.
        /// </summary>
        public Highlight(TextMenu menu, string _arrowAnimation, string _arrowStopAnimation, string _backingAnimation, string _backingStopAnimation, Vector3 _arrowOffset, Vector3 _arrowShift, Vector3 _backingOffset, GameObject arrowOB, GameObject backingOB, RagePixelText.TextCollider tc, bool _hideOnDisable)
        {
            arrowAnimation = _arrowAnimation;
            arrowStopAnimation = _arrowStopAnimation;
            backingAnimation = _backingAnimation;
            backingStopAnimation = _backingStopAnimation;
            hideOnDisable = _hideOnDisable;
            arrowOffset = _arrowOffset;
            arrowShift = _arrowShift;
            backingOffset = _backingOffset;
            if (arrowOB != null)
            {
                GameObject arrowInst = GameObject.Instantiate<GameObject>(arrowOB);
                arrow = arrowInst.GetComponent<RagePixelSprite>();
            }

            if (backingOB != null)
            {
                GameObject backingInst = GameObject.Instantiate<GameObject>(backingOB);
                backing = backingInst.GetComponent<RagePixelSprite>();
            }
            if (arrow != null) arrow.gameObject.SetActive(false);
            if (backing != null) backing.gameObject.SetActive(false);
            if (menu!= null && tc != null) SetPosition(tc, menu);
        }

        public void SetPosition(RagePixelText.TextCollider tc, TextMenu menu)
        {
            enabled = false;
            BoxCollider2D cor = tc.cursorCollider.Colliders[0];
            // Estimates the number of text lines in the collider. For example, a height of 30 with
            // a leading of 10 gives 30 / 15 = 2, plus 1, so len is 3.
            int len = (int)(cor.size.y / (menu.textObject.textLeading * 1.5f)) + 1;
            active = true;
            if (arrow != null)
            {
                // Without hideOnDisable, the arrow stays visible whenever it is assigned; with it,
                // only Enable shows the arrow.
                if (!hideOnDisable) arrow.gameObject.SetActive(true);
                // Places the arrow at the collider's bottom-left corner, lowers it by hangValue
                // and raises it by len - 1 leadings. Setting parent keeps this world position, and
                // the next line forces the local z to 1.
                arrow.transform.position = cor.gameObject.transform.position + new Vector3(cor.offset.x - cor.size.x * 0.5f, cor.offset.y - cor.size.y * 0.5f - tc.hangValue + (len - 1) * menu.textObject.textLeading, 0) + arrowOffset;
                arrow.transform.parent = menu.transform;
                arrow.transform.localPosition += new Vector3(0, 0, -(arrow.transform.localPosition.z - 1));
            }
            if (backing != null)
            {
                // The height covers len lines plus 2, and the width is the collider width
                // truncated to an int.
                backing.SetSize(len * menu.textObject.textLeading + 2, (int)cor.size.x);
                backing.transform.position = cor.gameObject.transform.position + new Vector3(cor.offset.x - cor.size.x * 0.5f, cor.offset.y - cor.size.y * 0.5f - tc.hangValue, 0) + backingOffset;
                backing.transform.parent = menu.transform;
                backing.transform.localPosition += new Vector3(0, 0, -(backing.transform.localPosition.z - 1));
            }
        }

        public void Enable()
        {
            if (enabled) return;
            if (arrow != null)
            {
                if (hideOnDisable) arrow.gameObject.SetActive(true);
                // Enable's enabled guard and SetPosition's reset keep this shift from being added
                // twice to the same position.
                arrow.transform.position += arrowShift;
                arrow.PlayNamedAnimation(arrowAnimation);
            }
            if (backing != null)
            {
                backing.gameObject.SetActive(true);
                backing.PlayNamedAnimation(backingAnimation);
            }
            enabled = true;
        }

        public void Disable()
        {
            if (arrow != null)
            {
                arrow.PlayNamedAnimation(arrowStopAnimation);
                if (hideOnDisable) arrow.gameObject.SetActive(false);
            }
            if (backing != null)
            {
                // The backing stop animation is skipped when it is empty, while the arrow stop
                // animation always plays.
                if (backingStopAnimation != string.Empty) backing.PlayNamedAnimation(backingStopAnimation);
                backing.gameObject.SetActive(false);
            }
            enabled = false;
        }

        public void Hide()
        {
            // Clearing active makes the highlight loop stop at this entry and makes DisableAll
            // skip it.
            active = false;
            if (enabled) Disable();
            if (arrow != null) arrow.gameObject.SetActive(false);
            if (backing != null) backing.gameObject.SetActive(false);

        }
    }
    
}
