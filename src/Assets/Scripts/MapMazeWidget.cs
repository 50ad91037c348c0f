/*
 * Shows a grid map of a tunnel maze as a menu. Draw builds the cell grid once through Setup, turns
 * on every cell, shows the location sprite only in the current cell (playing an animation named
 * after the facing direction), then pushes the menu. Wall and exit visibility come from Memory
 * flags that are read only during Setup. Back, or a tap that is not also a select, hides the grid,
 * clears the dialog text and pops the menu at end of frame.
 */
using UnityEngine;
using System.Collections;

public class MapMazeWidget : Menu {
	MazeMapCell[,] cells;
	int width = 0;
	int height = 0;
	GameObject mazeCell;
	bool setup = false;

	/// <summary>
	/// Name, size and cell size take effect only on the first call, because setup stays true
	/// afterwards; later calls with other values reuse the first grid.
	/// </summary>
	public void Draw(int currX, int currY, MazeGenerator.MazeDirections dir, string mazeName = "tunnel", int _width = 5, int _height = 5, int cellSize = 13) {
		if(!setup) {
			Setup(mazeName, _width, _height, cellSize);
		}

		for(int w = 0; w < width; w++) {
			for(int h = 0; h < height; h++) {
				cells[w, h].gameObject.SetActive(true);

				if(w == currX && h == currY) {
					cells[w, h].location.gameObject.SetActive(true);
					cells[w, h].location.PlayNamedAnimation(dir.ToString());
				}
				else {
					cells[w, h].location.gameObject.SetActive(false);
				}
			}
		}

		MenuManager.PushMenuNextFrame(this);
	}

	protected override int InputFlags() {
		return (int)(InputFlag.SELECT | InputFlag.TAP | InputFlag.BACK | InputFlag.BACK_NO_KB);
	}

	public override void HandleInput(InputEvent inputEvent) {
		if(!Enabled) {
			return;
		}

		// A tap dismisses only when the same event is not also flagged as a select.
		if(inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB) || (inputEvent.HasFlag(InputFlag.TAP) && !inputEvent.HasFlag(InputFlag.SELECT))) {
			DialogManager.getInstance().dialogTypewriter.ClearText(false);

			for(int w = 0; w < width; w++) {
				for(int h = 0; h < height; h++) {
					cells[w, h].gameObject.SetActive(false);
				}
			}

			StartCoroutine(PopNextFrame());
		}
	}
	
	/// <summary>
	/// Waiting for end of frame lets the current input event finish before the menu is popped.
	/// </summary>
	IEnumerator PopNextFrame() {
		yield return new WaitForEndOfFrame();
		MenuManager.PopMenuIf(this);
	}

	private void Setup(string mazeName = "tunnel", int _width = 5, int _height = 5, int cellSize = 13) {
		width = _width;
		height = _height;

		// The prefab path is fixed; mazeName only changes the Memory keys read below.
		mazeCell = Resources.Load("Menus/TunnelMazeCell") as GameObject;
		cells = new MazeMapCell[width, height];

		// Centres the grid on the widget's origin and truncates to whole units. With 5 cells of
		// size 13 the start is -32.5, truncated to -32, so the cells sit at -32, -19, -6, 7 and 20
		// on each axis.
		Vector3 start = new Vector3(-width*cellSize*0.5f, -height*cellSize*0.5f, 0f);
		start.x = (int)start.x;
		start.y = (int)start.y;

		for(int w = 0; w < width; w++) {
			for(int h = 0; h < height; h++) {
				cells[w, h] = GameObject.Instantiate(mazeCell).GetComponent<MazeMapCell>();

				cells[w, h].transform.parent = transform;
				cells[w, h].transform.localPosition = start+new Vector3(w*cellSize, h*cellSize, 0f);

				// A wall is hidden when its "$<maze>_<x>_<y>_<DIR>" key holds "true"; the exit is
				// shown only when the FINISH key holds "true".
				cells[w, h].north.gameObject.SetActive((Memory.GetString("$"+mazeName+"_"+w+"_"+h+"_NORTH")) != "true");
				cells[w, h].south.gameObject.SetActive((Memory.GetString("$"+mazeName+"_"+w+"_"+h+"_SOUTH")) != "true");
				cells[w, h].east.gameObject.SetActive((Memory.GetString("$"+mazeName+"_"+w+"_"+h+"_EAST")) != "true");
				cells[w, h].west.gameObject.SetActive((Memory.GetString("$"+mazeName+"_"+w+"_"+h+"_WEST")) != "true");
				cells[w, h].exit.gameObject.SetActive((Memory.GetString("$"+mazeName+"_"+w+"_"+h+"_FINISH")) == "true");
			}
		}

		setup = true;
	}
}
