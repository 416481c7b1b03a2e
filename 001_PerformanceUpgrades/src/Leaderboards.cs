/*
 * Holds numbered leaderboard indices and a separate set of string identifier keys; nothing in this
 * class links an enum member to a string.
 */
using UnityEngine;

public static class Leaderboards
{
	/// <summary>
	/// Every value is set explicitly, starting at 2 and rising by one, so reordering members does
	/// not renumber them.
	/// </summary>
	public enum LeaderboardIndex 
	{
		XP					= 2,
		DRAG_CHALLENGE_1	= 3,
		DRAG_CHALLENGE_2	= 4,
		DRAG_CHALLENGE_3	= 5, 
		DRAG_CHALLENGE_4	= 6,
		DRAG_CHALLENGE_5	= 7,
		DRAG_CHALLENGE_6	= 8,
		DRIFT_CHALLENGE_1_5	= 9,
		DRIFT_CHALLENGE_2_5	= 10,
		DRIFT_CHALLENGE_3_5	= 11,
        DRIFT_CHALLENGE_4_5	= 12,
        DRIFT_CHALLENGE_5_5	= 13
	} 
	
	/// <summary>
	/// These fields are static but not readonly, so any code can reassign an identifier at runtime.
	/// </summary>
	public static string xp 			= "LEADERBOARD_ID_XP";
	public static string drag1			= "LEADERBOARD_ID_DRAG_1";
	public static string drag2			= "LEADERBOARD_ID_DRAG_2";
	public static string drag3			= "LEADERBOARD_ID_DRAG_3";
	public static string drag4			= "LEADERBOARD_ID_DRAG_4";
	public static string drag5			= "LEADERBOARD_ID_DRAG_5";
	public static string drag6			= "LEADERBOARD_ID_DRAG_6";
	public static string drift1			= "LEADERBOARD_ID_DRIFT_1";
	public static string drift2			= "LEADERBOARD_ID_DRIFT_2";
	public static string drift3			= "LEADERBOARD_ID_DRIFT_3";
	public static string drift4			= "LEADERBOARD_ID_DRIFT_4";
	public static string drift5			= "LEADERBOARD_ID_DRIFT_5";
}
