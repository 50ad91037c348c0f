/*
 * Outlines a RagePixelSprite by placing four tinted copies of it one unit left, right, down and up
 * and slightly behind it, parented to the sprite. Highlight first clones the sprite once as a
 * template with its children removed, its own mesh and animation off, then clones that template
 * four times and destroys it. Update keeps the copies on the parent's current animation row, cell
 * and flip, so the outline follows the animation. Clear destroys the copies and their meshes, and
 * a new Highlight call clears the old copies before building new ones.
 */
using UnityEngine;

public class SpriteHighlight : MonoBehaviour {

	public RagePixelSprite parent;
	/// <summary>
	/// Starts empty so the loops in Update and SetTintColor do nothing before Highlight runs.
	/// </summary>
	private RagePixelSprite[] highlightSprites = new RagePixelSprite[0];
	/// <summary>
	/// One offset per copy; the 0.01 z puts each copy just behind the parent.
	/// </summary>
	private Vector3[] offsets = new Vector3[4] { new Vector3(-1, 0, 0.01f), new Vector3(1, 0, 0.01f), new Vector3(0, -1, 0.01f), new Vector3(0, 1, 0.01f) };
	/// <summary>
	/// Clear does nothing until Highlight has run at least once.
	/// </summary>
	private bool initialized = false;
	
	public Color color;
	public bool standalone = false;
	/// <summary>
	/// One material shared by all instances, loaded from Resources on the first Highlight call.
	/// </summary>
	static Material HIGHLIGHT_MATERIAL = null;

	// Use this for initialization
	void Start ()
	{
		// Instantiate copies this component onto the outline copies, whose names contain
		// "__Highlight"; this check stops those copies from outlining themselves.
		if (standalone && !parent.name.Contains("__Highlight"))
			Highlight(parent, color);
	}

	public void Highlight(RagePixelSprite sprite, Color _color, float zPosition = 0)
	{
		initialized = true;
		
		if(HIGHLIGHT_MATERIAL == null)
		{
			HIGHLIGHT_MATERIAL = Resources.Load("Materials/HighlightMaterial") as Material;
		}

		parent = sprite;
		color = _color;

		// initialized was just set, so any copies from an earlier call are destroyed here.
		if (highlightSprites != null)
			Clear();

		highlightSprites = new RagePixelSprite[4];

		GameObject cSprite = Instantiate(parent.gameObject, parent.transform.position, parent.transform.rotation);

		// Children are renamed and destroyed, so the template holds only the sprite itself.
		foreach (Transform child in cSprite.transform)
		{
			child.name += "__Highlight__CarriedChild";
			
			if(child.GetComponent<MeshFilter>() != null)
			{
				child.GetComponent<MeshFilter>().mesh = Instantiate(parent.GetComponent<MeshFilter>().mesh);
			}
			Destroy(child.gameObject);
		}
		
		cSprite.name += "__Highlight__Parent";
		
		// The template gets its own mesh instance, which each copy then replaces with another
		// fresh instance.
		cSprite.GetComponent<MeshFilter>().mesh = Instantiate(parent.GetComponent<MeshFilter>().mesh);
		cSprite.GetComponent<RagePixelSprite>().playAnimation = false;
		
		for (int i = 0; i < 4; i++)
		{
			// Each copy sits at the parent position plus its offset, moved along z by zPosition.
			highlightSprites[i] = Instantiate(cSprite, parent.transform.position + offsets[i] + Vector3.forward*zPosition, parent.transform.rotation).GetComponent<RagePixelSprite>();

			foreach (Transform child in highlightSprites[i].transform)
			{
				child.name += "__Highlight__CarriedChild";

				if(child.GetComponent<MeshFilter>() != null)
				{
					child.GetComponent<MeshFilter>().mesh = Instantiate(parent.GetComponent<MeshFilter>().mesh);
				}
				Destroy(child.gameObject);
			}
			
			highlightSprites[i].name += "__Highlight";
			
			highlightSprites[i].GetComponent<MeshFilter>().mesh = Instantiate(parent.GetComponent<MeshFilter>().mesh);
			highlightSprites[i].transform.parent = parent.transform;
			
			highlightSprites[i].useCustomMaterial = true;
			// The copy shows the parent's texture through the highlight material, tinted with
			// color.
			highlightSprites[i].GetComponent<Renderer>().material = HIGHLIGHT_MATERIAL;
			highlightSprites[i].GetComponent<Renderer>().material.mainTexture = parent.GetComponent<Renderer>().material.mainTexture;
			highlightSprites[i].GetComponent<Renderer>().material.color = color;

			PixelMover mover = highlightSprites[i].GetComponent<PixelMover>();

			if(mover != null)
			{
				// PixelMover and SetTag are removed from each copy; SetTag goes at once, while
				// PixelMover is destroyed at the end of the frame.
				Destroy(mover);
			}

			SetTag st = highlightSprites[i].gameObject.GetComponent<SetTag>();

			if(st != null)
			{
				DestroyImmediate(st);
			}
		}
		// The template is removed immediately, leaving only the four copies.
		DestroyImmediate(cSprite);
	}

	public void SetTintColor(Color tintColor)
	{
		// Recolours only the current copies; a later Highlight call sets its own color argument
		// again.
		foreach (RagePixelSprite sprite in highlightSprites)
			sprite.GetComponent<Renderer>().material.color = tintColor;
	}

	// Update is called once per frame
	public void Update ()
	{
		if (parent != null)
		{
			// Row and cell are copied only while the parent animates; flips are copied every
			// frame.
			if (parent.isPlaying())
			{
				foreach (RagePixelSprite sprite in highlightSprites)
				{
					if (sprite != null)
					{
						sprite.selectRow(parent.GetCurrentRowIndex());
						sprite.selectCell(parent.GetCurrentCellIndex());
						sprite.refreshMesh();
					}
				}
			}

			if (highlightSprites != null)
			{
				foreach (RagePixelSprite sprite in highlightSprites)
				{
					if (sprite != null)
					{
						sprite.SetVerticalFlip(parent.flipVertical);
						sprite.SetHorizontalFlip(parent.flipHorizontal);
					}
				}
			}
		}
	}

	public void Clear()
	{
		if (initialized)
		{
			foreach (RagePixelSprite sprite in highlightSprites)
				if (sprite != null)
				{
					Destroy(sprite.GetComponent<MeshFilter>().mesh);
					Destroy(sprite.gameObject);
				}

			// Resetting to an empty array keeps later loops safe after the copies are gone.
			highlightSprites = new RagePixelSprite[0];
		}
	}
}
