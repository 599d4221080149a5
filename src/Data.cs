/// <summary>
/// Cell type codes and the 6 × 6 board size shared by the game.
/// </summary>
public class Data {
	public enum Types {
		Empty = 0,
		Wood = 1,
		Stone = 2,
		Item = 3,
		Other = 4
	}
	public const int Rows = 6, Columns = 6;
}
