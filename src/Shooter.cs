/*
 * Plays one side's bubble wall on a grid of 11 columns by 16 rows. Start fills the top rows at
 * random and hooks the shared left, right and up events and this side's swap button, which act
 * only when this side's player is the local one. Shoot lands the current bubble with Land, clears
 * groups and loose bubbles with Pop, and keeps the grid, the bubble objects and the counter's list
 * in step. Land and Pop are static and work on any grid passed in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Shooter : MonoBehaviour
{
    public const int COLUMNS = 11;
    public const int ROWS = 7;
    public const int FIELD_ROWS = 16;
    public const int COLORS = 4;
    public const float TURN_STEP = 5f;
    public const float MIN_ANGLE = 10f;
    private const float SHOT_STEP = 0.1f;

    /// <summary>
    /// Set in Awake from side, so side must be set before the object is woken; a later shooter of
    /// the same side replaces the earlier one.
    /// </summary>
    public static Shooter master, client;

    public PlayerType side;
    public NetPlayer player;
    public Button swapButton;
    public BubbleCounter counter;
    /// <summary>
    /// Degrees, 90 being straight up; Turn keeps it between 10 and 170.
    /// </summary>
    public float lookAngle = 90;
    /// <summary>
    /// Colour indices from 0 to COLORS - 1; the grid stores them plus one.
    /// </summary>
    public int current, next;

    // each cell's colour + 1, 0 when empty; [column, row], row 0 at the top
    public int[,] grid = new int[COLUMNS, FIELD_ROWS];
    /// <summary>
    /// One object per filled cell, parallel to grid; each is also in counter.bubbles until popped.
    /// </summary>
    private GameObject[,] bubbles = new GameObject[COLUMNS, FIELD_ROWS];

    void Awake()
    {
        if (side == PlayerType.Master)
            master = this;
        else
            client = this;
    }

    void Start()
    {
        // Fills rows 0 to 6 of every column, 77 bubbles, leaving rows 7 to 15 empty for shots.
        for (int c = 0; c < COLUMNS; c++)
            for (int r = 0; r < ROWS; r++)
                Place(c, r, Random.Range(0, COLORS));
        current = Random.Range(0, COLORS);
        next = Random.Range(0, COLORS);

        // Each shooter adds to the same static events, so both hear every tap and IsLocal decides
        // which one acts. Left adds 5 degrees, turning toward 180, where the shot's x step is
        // negative.
        ButtonSet.OnLeft += () => Turn(TURN_STEP);
        ButtonSet.OnRight += () => Turn(-TURN_STEP);
        ButtonSet.OnUp += () => { if (IsLocal()) player.RequestShoot(lookAngle); };
        swapButton.onClick.AddListener(() => { if (IsLocal()) player.RequestSwapBubbles(); });
    }

    private bool IsLocal()
    {
        return player != null && player == NetPlayer.localPlayer;
    }

    private void Turn(float step)
    {
        if (!IsLocal())
            return;
        // For example, at 170 a left step gives 175, which is clamped back to 170.
        lookAngle = Mathf.Clamp(lookAngle + step, MIN_ANGLE, 180 - MIN_ANGLE);
        if (SFXManager.instance != null)
            SFXManager.instance.PlayTurn();
    }

    private void Place(int c, int r, int color)
    {
        grid[c, r] = color + 1;
        bubbles[c, r] = new GameObject("Bubble");
        counter.bubbles.Add(bubbles[c, r]);
    }

    public void SwapBubbles()
    {
        (current, next) = (next, current);
    }

    public void Shoot(float lookAngle)
    {
        // Uses the angle passed in, which hides the field of the same name.
        var (c, r) = Land(grid, lookAngle);
        Place(c, r, current);

        List<(int, int)> popped = Pop(grid, c, r);
        foreach (var (x, y) in popped)
        {
            // Pop has already emptied these cells in grid; this drops the matching objects from
            // the counter and from bubbles.
            counter.bubbles.Remove(bubbles[x, y]);
            bubbles[x, y].AddComponent<DestroyAfterTime>();
            bubbles[x, y] = null;
        }
        if (popped.Count > 0 && SFXManager.instance != null)
            SFXManager.instance.PlayCrunch();

        // current takes next and a new random next follows, so a swap only changes the order of
        // the two.
        current = next;
        next = Random.Range(0, COLORS);
    }

    // the empty cell where a bubble shot from the bottom centre at lookAngle degrees (90 = up)
    // first touches a bubble or the top, bouncing off the side walls
    public static (int, int) Land(int[,] grid, float lookAngle)
    {
        // Cell (c, r) covers x from c to c + 1, its centre at c + 0.5; the shot starts at the
        // bottom edge, x = 5.5, y = 16 for an 11-column grid.
        float width = grid.GetLength(0);
        float angle = Mathf.Clamp(lookAngle, MIN_ANGLE, 180 - MIN_ANGLE) * Mathf.Deg2Rad;
        float x = width / 2, y = grid.GetLength(1);
        // y falls as the shot rises, since row 0 is the top; each step moves 0.1 cells.
        float dx = Mathf.Cos(angle) * SHOT_STEP, dy = -Mathf.Sin(angle) * SHOT_STEP;

        while (y > 0.5f && !Touches(grid, x, y))
        {
            x += dx;
            y += dy;
            // Past the edge range of a bubble centre, dx is mirrored and x is pulled back inside.
            if (x < 0.5f || x > width - 0.5f)
            {
                dx = -dx;
                x = Mathf.Clamp(x, 0.5f, width - 0.5f);
            }
        }
        // Truncation gives the cell holding the point; straight up on a fresh wall, the loop stops
        // once y drops below 7.5, under the centre of cell (5, 6), giving (5, 7).
        return ((int)x, (int)y);
    }

    /// <summary>
    /// Checks the 3 by 3 cells around the point for a filled centre closer than 1, two bubble radii
    /// of 0.5.
    /// </summary>
    private static bool Touches(int[,] grid, float x, float y)
    {
        for (int c = (int)x - 1; c <= (int)x + 1; c++)
            for (int r = (int)y - 1; r <= (int)y + 1; r++)
                if (Filled(grid, c, r) && (c + 0.5f - x) * (c + 0.5f - x) + (r + 0.5f - y) * (r + 0.5f - y) < 1)
                    return true;
        return false;
    }

    // the cells that pop when a bubble lands at (c, r): its touching group of 3 or more of one colour,
    // then every bubble left with no path to the top; they are emptied in the grid
    public static List<(int, int)> Pop(int[,] grid, int c, int r)
    {
        // The group includes the landed cell; under 3 cells nothing pops and the grid keeps the
        // landed bubble.
        List<(int, int)> popped = Group(grid, c, r, true);
        if (popped.Count < 3)
            return new List<(int, int)>();
        foreach (var (x, y) in popped)
            grid[x, y] = 0;

        // Every filled cell joined to a row-0 cell through filled neighbours of any colour.
        var held = new HashSet<(int, int)>();
        for (int x = 0; x < grid.GetLength(0); x++)
            if (grid[x, 0] != 0)
                held.UnionWith(Group(grid, x, 0, false));

        // Filled cells not held fall; they join popped, so its count covers matched and fallen
        // bubbles alike.
        for (int x = 0; x < grid.GetLength(0); x++)
            for (int y = 0; y < grid.GetLength(1); y++)
                if (grid[x, y] != 0 && !held.Contains((x, y)))
                {
                    popped.Add((x, y));
                    grid[x, y] = 0;
                }
        return popped;
    }

    private static List<(int, int)> Group(int[,] grid, int c, int r, bool sameColor)
    {
        // found is also the work queue: i walks it while new neighbours are appended, four per
        // cell, no diagonals, matched against the colour at (c, r).
        var found = new List<(int, int)> { (c, r) };
        for (int i = 0; i < found.Count; i++)
        {
            var (x, y) = found[i];
            foreach (var (nx, ny) in new[] { (x - 1, y), (x + 1, y), (x, y - 1), (x, y + 1) })
                if (Filled(grid, nx, ny) && (!sameColor || grid[nx, ny] == grid[c, r]) && !found.Contains((nx, ny)))
                    found.Add((nx, ny));
        }
        return found;
    }

    private static bool Filled(int[,] grid, int c, int r)
    {
        // Cells outside the grid count as empty, so Group and Touches may probe past the edges.
        return c >= 0 && r >= 0 && c < grid.GetLength(0) && r < grid.GetLength(1) && grid[c, r] != 0;
    }
}
