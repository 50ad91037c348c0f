/*
 * Carves a random maze with a depth-first walk on an explicit stack, keeping each cell's open
 * sides as bit flags. It then writes "true" or "false" into Memory for each cell's four sides and
 * its finish flag. The exit is the first cell reached at the greatest stack depth. On a 1x1 grid
 * nothing is carved, so the start is the finish.
 */
using UnityEngine;
using System.Collections.Generic;

//Carves a maze from 0,0 into Memory: "$name_x_y_DIRECTION" where open, "$name_x_y_FINISH" at the farthest cell
public class MazeGenerator {
	/// <summary>
	/// Each direction is its own bit, so a cell's open sides combine in one int with |= and are
	/// tested with &amp;.
	/// </summary>
	public enum MazeDirections { NORTH = 1, SOUTH = 2, EAST = 4, WEST = 8 };

	//per direction: the step it takes and the direction back
	private static MazeDirections[] directions = { MazeDirections.NORTH, MazeDirections.SOUTH, MazeDirections.EAST, MazeDirections.WEST };
	private static int[] stepX = { 0, 0, 1, -1 };
	private static int[] stepY = { 1, -1, 0, 0 };
	private static MazeDirections[] opposite = { MazeDirections.SOUTH, MazeDirections.NORTH, MazeDirections.WEST, MazeDirections.EAST };

	public int cellSize;

	public void BuildMaze(int width, int height, string name) {
		int[,] open = new int[width, height];
		bool[,] visited = new bool[width, height];

		// Cells are pushed as y * width + x; with width 4, cell (1,2) is 9, read back as 9 % 4 = 1
		// and 9 / 4 = 2.
		Stack<int> path = new Stack<int>();
		int exitX = 0;
		int exitY = 0;
		int deepest = 0;

		visited[0, 0] = true;
		path.Push(0);
		while(path.Count > 0) {
			int x = path.Peek() % width;
			int y = path.Peek() / width;

			List<int> options = new List<int>();
			for(int d = 0; d < directions.Length; d++) {
				int nx = x + stepX[d];
				int ny = y + stepY[d];
				if(nx >= 0 && nx < width && ny >= 0 && ny < height && !visited[nx, ny]) {
					options.Add(d);
				}
			}

			// A dead end backtracks to the previous cell on the stack.
			if(options.Count == 0) {
				path.Pop();
				continue;
			}

			int go = options[Random.Range(0, options.Count)];
			int cx = x + stepX[go];
			int cy = y + stepY[go];
			// Both cells open their shared side, so the passage reads open from either end.
			open[x, y] |= (int)directions[go];
			open[cx, cy] |= (int)opposite[go];
			visited[cx, cy] = true;
			path.Push(cy * width + cx);

			//the depth on the carving path is the distance from the start
			if(path.Count > deepest) {
				deepest = path.Count;
				exitX = cx;
				exitY = cy;
			}
		}

		for(int w = 0; w < width; w++) {
			for(int h = 0; h < height; h++) {
				foreach(MazeDirections dir in directions) {
					Memory.SetString("$" + name + "_" + w + "_" + h + "_" + dir, (open[w, h] & (int)dir) != 0 ? "true" : "false");
				}
				Memory.SetString("$" + name + "_" + w + "_" + h + "_FINISH", (w == exitX && h == exitY) ? "true" : "false");
			}
		}
	}
}
