/*
 * HandleInput drives the puzzle. Each D-pad press moves the player one cell, then the chaser one
 * cell towards it, then redraws the grid into textObject. A caught player uses up a chance and
 * restarts from the start cells, or fails if no chance is left. Reaching E wins, having no open
 * neighbour counts as trapped, and back escapes. After Finish, the finished flag stops all further
 * input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//The chase puzzle (<chasePuzzle ...>): '#' wall, 'P' player, 'C' chaser, 'E' exit; the chaser steps after each player step
public class ChaseWidget : Menu
{
    public Action onWin;
    public Action onTrapped;
    public Action onEscape;
    public Action onFail;
    public Action onFailResume;

    public string tutorialDialogueFile;

    public RagePixelText textObject;
    public string[] layout;
    /// <summary>
    /// These are the catches forgiven: each catch while this is above zero resets positions and
    /// calls onFailResume, and the next catch calls onFail.
    /// </summary>
    public int chances = 1;

    /// <summary>
    /// Direction 0 is up, 1 down, 2 left and 3 right. y grows downwards, with row 0 being layout's
    /// first string.
    /// </summary>
    private static int[] stepX = { 0, 0, -1, 1 };
    private static int[] stepY = { -1, 1, 0, 0 };

    private int width;
    private int height;
    private int playerX, playerY;
    private int chaserX, chaserY;
    private bool finished;

    void Start()
    {
        ResetPositions();
        UpdateMenu();
    }

    void ResetPositions()
    {
        // Rows may differ in length, so width is the longest row. If P or C appears more than
        // once, the last one in reading order is used.
        height = layout.Length;
        width = 0;
        for (int y = 0; y < height; y++)
        {
            width = Mathf.Max(width, layout[y].Length);
            for (int x = 0; x < layout[y].Length; x++)
            {
                if (layout[y][x] == 'P')
                {
                    playerX = x;
                    playerY = y;
                }
                else if (layout[y][x] == 'C')
                {
                    chaserX = x;
                    chaserY = y;
                }
            }
        }
    }

    protected override int InputFlags()
    {
        return (int)(InputFlag.DPAD | InputFlag.BACK | InputFlag.BACK_NO_KB);
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if (!Enabled || finished)
            return;

        if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB))
        {
            Finish(onEscape);
            return;
        }

        int direction = -1;
        if (inputEvent.HasFlag(InputFlag.UP))
            direction = 0;
        else if (inputEvent.HasFlag(InputFlag.DOWN))
            direction = 1;
        else if (inputEvent.HasFlag(InputFlag.LEFT))
            direction = 2;
        else if (inputEvent.HasFlag(InputFlag.RIGHT))
            direction = 3;

        // A wall, the grid's edge or the end of a short row stops the move, and the chaser does
        // not step either.
        if (direction == -1 || Blocked(playerX + stepX[direction], playerY + stepY[direction]))
            return;

        playerX += stepX[direction];
        playerY += stepY[direction];

        // The exit is checked before the chaser moves, so reaching E wins even when the chaser
        // would have caught the player.
        if (layout[playerY][playerX] == 'E')
        {
            UpdateMenu();
            Finish(onWin);
            return;
        }

        MoveChaser();
        UpdateMenu();

        if (chaserX == playerX && chaserY == playerY)
        {
            if (chances > 0)
            {
                chances--;
                ResetPositions();
                UpdateMenu();
                onFailResume();
            }
            else
            {
                Finish(onFail);
            }
        }
        else if (Trapped())
        {
            Finish(onTrapped);
        }
    }

    void Finish(Action outcome)
    {
        finished = true;
        outcome();
    }

    bool Blocked(int x, int y)
    {
        // x is checked against its own row's length, so cells past a short row act as walls. y is
        // tested first, so layout[y] is never read out of range.
        return y < 0 || y >= height || x < 0 || x >= layout[y].Length || layout[y][x] == '#';
    }

    bool Trapped()
    {
        for (int d = 0; d < 4; d++)
        {
            int x = playerX + stepX[d];
            int y = playerY + stepY[d];
            // The chaser's cell counts as closed, so a player in a dead end with the chaser in its
            // only opening is trapped.
            if (!Blocked(x, y) && !(x == chaserX && y == chaserY))
                return false;
        }
        return true;
    }

    // One step along the shortest way to the player (distances spread from the player over the free cells).
    void MoveChaser()
    {
        int[,] distance = new int[width, height];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                distance[x, y] = -1;

        Queue<int> open = new Queue<int>();
        distance[playerX, playerY] = 0;
        // Cells are queued as y * width + x. With width 5, cell (2, 3) is 17, which decodes as 17
        // % 5 = 2 and 17 / 5 = 3.
        open.Enqueue(playerY * width + playerX);
        while (open.Count > 0)
        {
            int cell = open.Dequeue();
            int cx = cell % width;
            int cy = cell / width;
            for (int d = 0; d < 4; d++)
            {
                int nx = cx + stepX[d];
                int ny = cy + stepY[d];
                if (!Blocked(nx, ny) && distance[nx, ny] == -1)
                {
                    distance[nx, ny] = distance[cx, cy] + 1;
                    open.Enqueue(ny * width + nx);
                }
            }
        }

        // The chaser only moves to a neighbour strictly closer than its own cell, taking the first
        // in direction order on a tie. If the player is unreachable, its distance is -1, so
        // nothing beats it and it stays put.
        int best = distance[chaserX, chaserY];
        int bestX = chaserX;
        int bestY = chaserY;
        for (int d = 0; d < 4; d++)
        {
            int nx = chaserX + stepX[d];
            int ny = chaserY + stepY[d];
            if (!Blocked(nx, ny) && distance[nx, ny] != -1 && distance[nx, ny] < best)
            {
                best = distance[nx, ny];
                bestX = nx;
                bestY = ny;
            }
        }
        chaserX = bestX;
        chaserY = bestY;
    }

    public override void UpdateMenu()
    {
        if (height == 0)
            return;

        string grid = string.Empty;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // The player is drawn over the chaser. Blocked pads short rows with '#' up to
                // width, so every row drawn has the same length.
                if (x == playerX && y == playerY)
                    grid += "P";
                else if (x == chaserX && y == chaserY)
                    grid += "C";
                else if (Blocked(x, y))
                    grid += "#";
                else if (layout[y][x] == 'E')
                    grid += "E";
                else
                    grid += ".";
            }
            if (y != height - 1)
                grid += "\n";
        }
        textObject.SetText(grid);
    }
}
