/*
 * Shows a modal pop-up when an inventory item is gained, lost or swapped. AddItem, RemoveItem and
 * ReplaceItem first write "true" or "false" to Memory under the item id. Unless silent, they show
 * the item's sprite and message through SetItem and play a sound. RemoveItem and ReplaceItem also
 * leave set-menu mode when the set menu's currentTag matches the lost item's sprite sheet. SetItem
 * pauses the scene and pushes the pop-up, and HandleInput dismisses it and unpauses.
 */
using UnityEngine;
using System;

public class InventoryPopup : Menu {
	public RagePixelSprite sprite;
	public RagePixelSprite loadBox;
	public RagePixelText text;
	
	float creationTime = -1f;
	
	/// <summary>
	/// BACK flags are requested, but HandleInput only closes on SELECT or TAP.
	/// </summary>
	protected override int InputFlags() {
		return (int)(InputFlag.SELECT | InputFlag.TAP | InputFlag.BACK | InputFlag.BACK_NO_KB);
	}
	
	void SetItem(string id, string message) {
		if(SceneManager.Instance.inventoryMenu != null) {
			SceneManager.Instance.inventoryMenu.SetVisible(false);
		}
		
		// Read by HandleInput to ignore input for the first second.
		creationTime = Time.time;
		gameObject.SetActive(true);
		
		string spriteName = InventoryMenu.GetInventoryItemByID(id).spriteName;
		
		// A leading "$" means the sprite name is looked up in Memory.
		if(spriteName.StartsWith("$")) {
			spriteName = Memory.GetString(spriteName);
		}
		
		// "A,B" sets sprite sheet A and plays animation B.
		if(spriteName.Contains(",")) {
			string[] spns = spriteName.Split(',');
			sprite.SetSprite(spns[0]);
			sprite.PlayNamedAnimation(spns[1]);
		}
		else {
			sprite.SetSprite(spriteName);
		}
		
		text.text = message;
		text.meshIsDirty = true;
		text.refreshMesh(false);
		// Centres the text on the pop-up. The offset is half the width, plus 2.5 for an odd whole
		// width and 2 for an even one: width 41 gives -20.5 + 2.5 = -18, and width 40 gives -20 +
		// 2 = -18.
		text.transform.localPosition = new Vector3((-text.GetComponent<Renderer>().bounds.size.x * 0.5f) + ((int) text.GetComponent<Renderer>().bounds.size.x % 2 == 1 ? 2.5f : 2f), text.transform.localPosition.y, text.transform.localPosition.z);
		
		loadBox.PlayNamedAnimation("loadBoxAni");

		if(SceneManager.Instance.inventoryMenu != null) {
			SceneManager.Instance.inventoryMenu.Refresh();
		}
		
		// The scene stays paused until HandleInput dismisses the pop-up.
		SceneManager.Instance.Paused = true;
		MenuManager.PushMenuNextFrame(this);
	}
	
	/// <summary>
	/// silent still records the item in Memory; it only skips the pop-up and sound.
	/// </summary>
	public void AddItem(string id, string message = null, string audioClip = null, bool silent = false) {
		Memory.SetString(id, "true", false);
		
		if(silent) {
			return;
		}
		
		if(message == null) {
			message = InventoryMenu.GetInventoryItemByID(id).itemName + " added to items";
		}
		
		SetItem(id, message);
		
		AudioManager.Instance.PlaySound(audioClip != null ? audioClip : "Happy", 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f, -1f, false);
	}
	
	public void RemoveItem(string id, string message = null, string audioClip = null, bool silent = false) {
		Memory.SetString(id, "false", false);
		
		if(silent) {
			return;
		}
		
		if(message == null) {
			message = InventoryMenu.GetInventoryItemByID(id).itemName + " removed from items";
		}
		
		SetItem(id, message);
		
		AudioManager.Instance.PlaySound(audioClip != null ? audioClip : "LoseItem", 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f, -1f, false);
		
		CheckSetMenu(id);
	}
	
	public void ReplaceItem(string id0, string id1, string message = null, string audioClip = null, bool silent = false) {
		Memory.SetString(id0, "false", false);
		Memory.SetString(id1, "true", false);

		if(silent) {
			return;
		}
		
		if(message == null) {
			message = InventoryMenu.GetInventoryItemByID(id0).itemName + " has become " + InventoryMenu.GetInventoryItemByID(id1).itemName;
		}
		
		// The pop-up shows the new item, id1, while the message names both.
		SetItem(id1, message);
		
		AudioManager.Instance.PlaySound(audioClip != null ? audioClip : "Happy", 1f, false, 0f, 0f, false, 0f, 0f, string.Empty, 0f, -1f, false);

		CheckSetMenu(id0);
	}
	
	/// <summary>
	/// Compares only the sheet part before any comma with the set menu's currentTag. Unlike
	/// SetItem, a "$" name is not resolved here.
	/// </summary>
	void CheckSetMenu(string id) {
		string spriteName = InventoryMenu.GetInventoryItemByID(id).spriteName;
		
		if(spriteName.Contains(",")) {
			spriteName = spriteName.Split(',')[0];
		}
		
		if(SceneManager.Instance.setMenu.currentTag == spriteName) {
			SceneManager.Instance.SetMenuMode(string.Empty, false, false, false);
		}
	}
	
	public override void HandleInput(InputEvent inputEvent) {
		if(!Enabled) {
			return;
		}
		
		// Input within one second of SetItem is ignored, so the input that caused the pop-up
		// cannot close it.
		if((Time.time - creationTime) > 1f) {
			if(inputEvent.HasFlag(InputFlag.SELECT) || inputEvent.HasFlag(InputFlag.TAP)) {
				gameObject.SetActive(false);
				MenuManager.PopMenuIf(this);
				
				SceneManager.Instance.Paused = false;
			}
		}
	}	
}
