public enum LANGUAGE { KO = 1, EN = 2, JP = 3 }

public enum StartType { Continue = 1, NewGame = 2, Resurrect = 3, Portal = 4 }

public struct POSITION
{
	public int X;
	public int Y;
}

public class camScript
{
	public enum SMOOTHNESS { SMOOTH = 3 }
}

public static class MonsterBStep
{
	// one step of a monster B toward the hero: along the longer distance first, else along the other;
	// it stays where it is when neither cell is free
	public static POSITION Toward(POSITION monster, POSITION hero, System.Func<int, int, bool> canMoveTo)
	{
		int dy = System.Math.Sign(hero.Y - monster.Y);
		int dx = System.Math.Sign(hero.X - monster.X);
		bool verticalFirst = System.Math.Abs(hero.Y - monster.Y) >= System.Math.Abs(hero.X - monster.X);
		POSITION next = monster;
		for (int i = 0; i < 2; i++, verticalFirst = !verticalFirst) {
			int y = monster.Y + (verticalFirst ? dy : 0);
			int x = monster.X + (verticalFirst ? 0 : dx);
			if ((y != monster.Y || x != monster.X) && canMoveTo(y, x)) {
				next.Y = y;
				next.X = x;
				break;
			}
		}
		return next;
	}
}

public static class MapRows
{
	// lays rows of cells (separated by spaces) at (top, left) of an empty map of "."; keep(y, x, cell)
	// says what the map keeps of each cell
	public static string[,] Lay(string[] rows, int top, int left, int maxY, int maxX, System.Func<int, int, string, string> keep)
	{
		string[,] map = new string[maxY, maxX];
		for (int y = 0; y < maxY; y++)
			for (int x = 0; x < maxX; x++)
				map[y, x] = ".";
		for (int y = 0; y < rows.Length; y++) {
			string[] cells = rows[y].Split(' ');
			for (int x = 0; x < cells.Length; x++)
				map[top + y, left + x] = keep(top + y, left + x, cells[x]);
		}
		return map;
	}
}
